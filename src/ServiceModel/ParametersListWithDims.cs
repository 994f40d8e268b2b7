/*
 * Holds a list of parameter names alongside two uint arrays of column and row dims, and hands out
 * a copy of the matching array on each read.
 */
namespace NationalInstruments.VeriStand.ServiceModel
{
    public class ParametersListWithDims
    {
        public ParametersListWithDims()
        {
            _parameters = new string[] {};
            _colDims = new uint[] {};
            _rowDims = new uint[] {};
        }

        public ParametersListWithDims(string[] parameterNames, uint[] parameterColDims, uint[] parameterRowDims)
        {
            // The arrays are stored as passed, not copied, so later changes by the caller show
            // through the getters; a null argument makes the matching getter throw on Clone.
            _parameters = parameterNames;
            _colDims = parameterColDims;
            _rowDims = parameterRowDims;
        }

        public string[] GetParameters()
        {
            return (string[]) _parameters.Clone();
        }
        public uint[] GetColDims()
        {
            return (uint[]) _colDims.Clone();
        }
        public uint[] GetRowDims()
        {
            return (uint[]) _rowDims.Clone();
        }

        private string[] _parameters;
        private uint[] _colDims;
        private uint[] _rowDims;
    }
}
