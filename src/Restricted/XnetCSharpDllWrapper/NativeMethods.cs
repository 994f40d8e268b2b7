using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NationalInstruments.Restricted.XnetCSharpDllWrapper
{
    /// <summary>
    /// P/Invoke declarations over three native libraries, all using Cdecl. Most entry points return
    /// an int status that StatusToString can describe. GetFileSignature returns void and reports
    /// its status through an out parameter instead.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// These are bare file names, so the loader finds them through the normal DLL search path
        /// on first call. A missing library surfaces then as DllNotFoundException, not at startup.
        /// </summary>
        private const string NIXnetDllName = "nixnet.dll";
        private const string NIXntHcDllName = "nixnthc.dll";
        private const string NiXnetDbDllName = "nixnetdb.dll";

        [DllImport(NIXnetDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "nxSystemOpen")]
        internal static extern int OpenSystem(out uint systemReference);

        [DllImport(NIXnetDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "nxSystemClose")]
        internal static extern int CloseSystem(uint systemReference);

        /// <summary>
        /// With BestFitMapping off and ThrowOnUnmappableChar on, a character with no ANSI
        /// equivalent throws instead of being silently replaced by a look-alike. Call this first to
        /// learn the two buffer sizes for GetDatabaseList.
        /// </summary>
        [DllImport(NIXnetDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "nxdbGetDatabaseListSizes", BestFitMapping = false, ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi)]
        internal static extern int GetDatabaseListSizes([MarshalAs(UnmanagedType.LPStr)] string ipAddress, out uint sizeofNameBuffer, out uint sizeofFilepathBuffer);

        /// <summary>
        /// Each StringBuilder needs at least the capacity passed beside it; the marshaler copies
        /// the native text back into it after the call.
        /// </summary>
        [DllImport(NIXnetDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "nxdbGetDatabaseList", BestFitMapping = false, ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi)]
        internal static extern int GetDatabaseList([MarshalAs(UnmanagedType.LPStr)] string ipAddress, uint sizeofNamesBuffer, [MarshalAs(UnmanagedType.LPStr)] StringBuilder namesBuffer, uint sizeofFilepathBuffer, [MarshalAs(UnmanagedType.LPStr)] StringBuilder filepathBuffer, out uint nNumberOfDatabases);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbOpenDatabase", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int OpenDatabase([MarshalAs(UnmanagedType.LPStr)] string databaseName, out uint databaseReference);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbCloseDatabase", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int CloseDatabase(uint databaseReference, uint closeAllRefs);

        /// <summary>
        /// This is the 64-bit alias entry point, so the baud rate is a full UInt64.
        /// </summary>
        [DllImport(NIXnetDllName, EntryPoint = "nxdbAddAlias64", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int AddDatabase([MarshalAs(UnmanagedType.LPStr)] string databaseName, [MarshalAs(UnmanagedType.LPStr)] string databaseFilepath, UInt64 defaultBaudRate);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbRemoveAlias", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int RemoveDatabase([MarshalAs(UnmanagedType.LPStr)] string databaseName);

        [DllImport(NIXnetDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "nxdbDeploy", BestFitMapping = false, ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi)]
        internal static extern int DeployDatabase([MarshalAs(UnmanagedType.LPStr)] string ipAddress, [MarshalAs(UnmanagedType.LPStr)] string databaseName, uint waitForComplete, out uint percentComplete);

        [DllImport(NIXnetDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "nxdbUndeploy", BestFitMapping = false, ThrowOnUnmappableChar = true, CharSet = CharSet.Ansi)]
        internal static extern int UndeployDatabase([MarshalAs(UnmanagedType.LPStr)] string ipAddress, [MarshalAs(UnmanagedType.LPStr)] string databaseName);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbSaveDatabase", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int SaveDatabase(uint databaseReference, [MarshalAs(UnmanagedType.LPStr)] string databaseFilepath);

        /// <summary>
        /// Three overloads bind the same native function. The managed type of value decides the
        /// width sent, so propertySize has to match it, for example 4 for UInt32 and 8 for UInt64.
        /// </summary>
        [DllImport(NIXnetDllName, EntryPoint = "nxhdndbAliasSetProperty", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int DbAliasSetProperty([MarshalAs(UnmanagedType.LPStr)] string databaseAlias, uint propertyID, uint propertySize, ref UInt32 value);

        [DllImport(NIXnetDllName, EntryPoint = "nxhdndbAliasSetProperty", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int DbAliasSetProperty([MarshalAs(UnmanagedType.LPStr)] string databaseAlias, uint propertyID, uint propertySize, ref UInt64 value);

        /// <summary>
        /// Without MarshalAs, a ref bool is marshaled as a 4-byte Win32 BOOL, not a single byte.
        /// </summary>
        [DllImport(NIXnetDllName, EntryPoint = "nxhdndbAliasSetProperty", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int DbAliasSetProperty([MarshalAs(UnmanagedType.LPStr)] string databaseAlias, uint propertyID, uint propertySize, ref bool value);

        [DllImport(NIXnetDllName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "nxBlink")]
        internal static extern int Blink(uint interfaceReference, uint modifier);

        /// <summary>
        /// This is the size query for GetDBCAttribute: size the StringBuilder from
        /// attributeTextSize before making the second call.
        /// </summary>
        [DllImport(NIXnetDllName, EntryPoint = "nxdbGetDBCAttributeSize", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int GetDBCAttributeSize(uint objectReference, uint mode, [MarshalAs(UnmanagedType.LPStr)] string attributeName, out uint attributeTextSize);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbGetDBCAttribute", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int GetDBCAttribute(uint objectReference, uint mode, [MarshalAs(UnmanagedType.LPStr)] string attributeName, uint attributeTextSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder attributeText, out uint isDefault);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbFindObject", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int FindObject(uint objectReference, uint objectClass, [MarshalAs(UnmanagedType.LPStr)] string objectName, out uint foundObjectReference);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbCreateObject", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int CreateObject(uint parentObjectReference, uint objectClass, [MarshalAs(UnmanagedType.LPStr)] string objectName, out uint createdObjectReference);

        #region Status
        /// <summary>
        /// The StringBuilder needs room for sizeOfString characters, since the native side writes
        /// up to that many into it.
        /// </summary>
        [DllImport(NIXnetDllName, EntryPoint = "nxStatusToString", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StatusToString(int status, uint sizeOfString, [MarshalAs(UnmanagedType.LPStr)] StringBuilder statusDescription);
        #endregion

        #region Normal Object Property Getters
        /// <summary>
        /// Query the size first for the string and array overloads of GetProperty, so the buffer
        /// can be allocated to fit.
        /// </summary>
        [DllImport(NIXnetDllName, EntryPoint = "nxGetPropertySize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetPropertySize(uint objectReference, uint propertyId, out uint propertySize);

        [DllImport(NIXnetDllName, EntryPoint = "nxGetProperty", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int GetProperty(uint objectReference, uint propertyId, uint propertySize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder value);

        [DllImport(NIXnetDllName, EntryPoint = "nxGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProperty(uint objectReference, uint propertyId, uint propertySize, out byte value);

        [DllImport(NIXnetDllName, EntryPoint = "nxGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProperty(uint objectReference, uint propertyId, uint propertySize, out double value);

        [DllImport(NIXnetDllName, EntryPoint = "nxGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProperty(uint objectReference, uint propertyId, uint propertySize, out uint value);

        /// <summary>
        /// Arrays of blittable elements are pinned and passed directly, so native writes land in
        /// the managed array, which must hold the whole property.
        /// </summary>
        [DllImport(NIXnetDllName, EntryPoint = "nxGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProperty(uint objectReference, uint propertyId, uint propertySize, uint[] values);

        [DllImport(NIXnetDllName, EntryPoint = "nxGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProperty(uint objectReference, uint propertyId, uint propertySize, byte[] values);

        [DllImport(NIXnetDllName, EntryPoint = "nxGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProperty(uint objectReference, uint propertyId, uint propertySize, out ulong value);
        #endregion

        #region DB Property Getters and Setters
        /// <summary>
        /// This is the same overload set as the getters above, bound to the nxdb entry points; pick
        /// the overload that matches the property's data type.
        /// </summary>
        [DllImport(NIXnetDllName, EntryPoint = "nxdbGetPropertySize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDbPropertySize(uint objectReference, uint propertyId, out uint propertySize);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbGetProperty", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int GetDbProperty(uint objectReference, uint propertyId, uint propertySize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder value);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDbProperty(uint objectReference, uint propertyId, uint propertySize, out byte value);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDbProperty(uint objectReference, uint propertyId, uint propertySize, out double value);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDbProperty(uint objectReference, uint propertyId, uint propertySize, out uint value);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDbProperty(uint objectReference, uint propertyId, uint propertySize, uint[] values);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDbProperty(uint objectReference, uint propertyId, uint propertySize, byte[] values);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbGetProperty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetDbProperty(uint objectReference, uint propertyId, uint propertySize, out ulong value);

        /// <summary>
        /// The string is copied into a null-terminated ANSI buffer for the call only; nothing is
        /// written back.
        /// </summary>
        [DllImport(NIXnetDllName, EntryPoint = "nxdbSetProperty", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        public static extern int SetDbProperty(uint objectReference, uint propertyId, uint propertySize, [MarshalAs(UnmanagedType.LPStr)] string value);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbSetProperty", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int SetDbProperty(uint objectReference, uint propertyId, uint propertySize, ref uint value);

        [DllImport(NIXnetDllName, EntryPoint = "nxdbSetProperty", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int SetDbProperty(uint objectReference, uint propertyId, uint propertySize, ref ulong value);
        #endregion

        #region NI-XNET Paths Functionality

        /// <summary>
        /// This comes from a different library than the rest; pathBufferLength must not exceed the
        /// StringBuilder's capacity.
        /// </summary>
        [DllImport(NIXntHcDllName, EntryPoint = "XnetGetPath", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern int GetXnetPath(uint pathType, uint pathSubType, [MarshalAs(UnmanagedType.LPStr)] StringBuilder pathBuffer, uint pathBufferLength);
        #endregion

        #region DBA Functionality

        /// <summary>
        /// This returns nothing; the status arrives in statusReference32. The file path is a
        /// StringBuilder, so it is marshaled in and out, not as a read-only string.
        /// </summary>
        [DllImport(NiXnetDbDllName, EntryPoint = "dbaGetFileSignature64", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void GetFileSignature(byte isDatabaseFile, ulong dbcBaudRate, [MarshalAs(UnmanagedType.LPStr)] StringBuilder filepathBuffer, [MarshalAs(UnmanagedType.LPStr)] StringBuilder signatureBuf, uint signatureBufLength, out uint statusReference32);

        /// <summary>
        /// All names land in one buffer with nameslen capacity, and number comes back through its
        /// own out parameter.
        /// </summary>
        [DllImport(NiXnetDbDllName, EntryPoint = "dbaGetOpenDatabases", BestFitMapping = false, ThrowOnUnmappableChar = true, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void GetOpenDatabases(out uint number, [MarshalAs(UnmanagedType.LPStr)] StringBuilder names, uint nameslen);
        #endregion
    }
}
