// Stand-in for NI's editor framework (namespace NationalInstruments.Core, command model): written from the plug-in's callers; not NI code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Shell;

namespace NationalInstruments.Core
{
    /// A command as the editor shows it: identity, label, images, menu placement and an ICommand behaviour.
    public partial interface ICommandEx : ICommand
    {
        string UniqueId { get; }
        string LabelTitle { get; set; }
        string ToolTip { get; set; }
        PlatformImage SmallImageSource { get; set; }
        PlatformImage LargeImageSource { get; set; }
        double Weight { get; set; }
        ICommandEx MenuParent { get; set; }
        ICommandEx PopupMenuParent { get; set; }
        object UIType { get; set; }
        ShellKeyGesture Shortcut { get; set; }
        bool Visible { get; set; }
    }

    /// What a command handler receives: the command's argument, the services of the place it runs from, and the values the
    /// handler may set for its visual (label, tool tip, image, visibility).
    public partial interface ICommandParameter
    {
        object Parameter { get; set; }
        string LabelTitle { get; set; }
        string ToolTip { get; set; }
        PlatformImage SmallImageSource { get; set; }
        object AssociatedVisual { get; set; }
        CommandSourceType CommandSourceType { get; set; }
        bool Visible { get; set; }
        bool Italicize { get; set; }

        /// The services of type T available here (the argument itself when it is a T, then services set on the parameter).
        IEnumerable<T> QueryService<T>();

        void SetService<T>(T service);
    }

    public enum CommandSourceType
    {
        Unknown,
        Menu,
        ContextMenu,
        ToolBar,
        ConfigurationPane,
        KeyGesture,
        Trigger
    }

    /// Base for command parameters: a plain holder of the values above.
    public partial class CommandParameter : ICommandParameter
    {
        private readonly List<KeyValuePair<Type, object>> _services = new List<KeyValuePair<Type, object>>();

        public CommandParameter() { Visible = true; }
        public CommandParameter(object parameter) : this() { Parameter = parameter; }
        public object Parameter { get; set; }
        public string LabelTitle { get; set; }
        public string ToolTip { get; set; }
        public PlatformImage SmallImageSource { get; set; }
        public object AssociatedVisual { get; set; }
        public CommandSourceType CommandSourceType { get; set; }
        public bool Visible { get; set; }
        public bool Italicize { get; set; }

        public IEnumerable<T> QueryService<T>()
        {
            if (Parameter is T p) yield return p;
            foreach (var s in _services.ToList())
                if (s.Value is T t) yield return t;
        }

        public void SetService<T>(T service)
        {
            _services.RemoveAll(s => s.Key == typeof(T));
            _services.Add(new KeyValuePair<Type, object>(typeof(T), service));
        }
    }

    /// Reading and writing the value a command's visual shows.
    public static partial class CommandParameterExtensions
    {
        public static object GetValue(this ICommandParameter parameter) =>
            parameter is IValueCommandParameter v ? v.Value : parameter?.Parameter;

        public static void SetValue(this ICommandParameter parameter, object value)
        {
            if (parameter is IValueCommandParameter v) v.Value = value;
            else if (parameter != null) parameter.Parameter = value;
        }

        public static string GetText(this ICommandParameter parameter) =>
            parameter is ITextCommandParameter t ? t.Text : parameter?.Parameter as string;

        public static void SetText(this ICommandParameter parameter, string text)
        {
            if (parameter is ITextCommandParameter t) t.Text = text;
            else if (parameter != null) parameter.Parameter = text;
        }
    }

    public partial interface IValueCommandParameter : ICommandParameter
    {
        object Value { get; set; }
    }

    public partial class ValueCommandParameter : CommandParameter, IValueCommandParameter
    {
        public ValueCommandParameter() { }
        public object Value { get; set; }
        public object PendingValue { get; set; }
    }

    public partial interface ITextCommandParameter : ICommandParameter
    {
        string Text { get; set; }
        PlatformBrush Brush { get; set; }
    }

    public partial class TextCommandParameter : CommandParameter, ITextCommandParameter
    {
        public TextCommandParameter() { }
        public string Text { get; set; }
        public PlatformBrush Brush { get; set; }
    }

    public partial interface ICheckableCommandParameter : ICommandParameter
    {
        bool? IsChecked { get; set; }
    }

    public partial class CheckableCommandParameter : CommandParameter, ICheckableCommandParameter
    {
        public bool? IsChecked { get; set; }

        public static void SetChecked(ICommandParameter parameter, bool? value)
        {
            if (parameter is ICheckableCommandParameter p) p.IsChecked = value;
        }

        public static bool IsCheckedOrDefault(ICommandParameter parameter, bool defaultValue) =>
            (parameter as ICheckableCommandParameter)?.IsChecked ?? defaultValue;
    }

    public partial interface IChoiceCommandParameter : ICommandParameter
    {
        IEnumerable<ChoiceCommandParameterChoice> Choices { get; set; }
        object Chosen { get; set; }
    }

    public partial class ChoiceCommandParameter : CommandParameter, IChoiceCommandParameter
    {
        public ChoiceCommandParameter() { Choices = new List<ChoiceCommandParameterChoice>(); }
        public IEnumerable<ChoiceCommandParameterChoice> Choices { get; set; }
        public object Chosen { get; set; }

        public static void SetChosen(ICommandParameter parameter, object chosen)
        {
            if (parameter is IChoiceCommandParameter p) p.Chosen = chosen;
        }
    }

    /// A command whose behaviour is the handlers it was built with.
    public partial class RelayCommandEx : ICommandEx
    {
        private readonly Action<ICommandParameter> _execute;
        private readonly Func<ICommandParameter, bool> _canExecute;

        protected RelayCommandEx() { Visible = true; }

        public RelayCommandEx(Action<ICommandParameter> execute) : this(execute, null) { }

        public RelayCommandEx(Action<ICommandParameter> execute, Func<ICommandParameter, bool> canExecute) : this()
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public static void HandleNoOp(ICommandParameter parameter) { }

        public string UniqueId { get; set; }
        public string LabelTitle { get; set; }
        public string ToolTip { get; set; }
        public PlatformImage SmallImageSource { get; set; }
        public PlatformImage LargeImageSource { get; set; }
        public double Weight { get; set; }
        public ICommandEx MenuParent { get; set; }
        public ICommandEx PopupMenuParent { get; set; }
        public object UIType { get; set; }
        public ShellKeyGesture Shortcut { get; set; }
        public bool Visible { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add => CommandExtensions.RequerySuggested += value;
            remove => CommandExtensions.RequerySuggested -= value;
        }

        /// Wraps a plain ICommand argument into a parameter unless it already is one.
        protected static ICommandParameter ToParameter(object parameter) =>
            parameter as ICommandParameter ?? new CommandParameter(parameter);

        public bool CanExecute(object parameter) => CanExecute(ToParameter(parameter));

        public void Execute(object parameter) => Execute(ToParameter(parameter));

        public virtual bool CanExecute(ICommandParameter parameter) => _canExecute == null || _canExecute(parameter);

        public virtual void Execute(ICommandParameter parameter) => _execute?.Invoke(parameter);

        public override string ToString() => UniqueId ?? LabelTitle ?? base.ToString();
    }

    /// One appearance of a command (in a menu, tool bar, pane) with its own label, weight and argument.
    public partial class ShellCommandInstance : CommandParameter, ICommandEx
    {
        private string _labelTitle;
        private PlatformImage _smallImage;

        public ShellCommandInstance(ICommandEx command) : this(command, null) { }

        public ShellCommandInstance(ICommandEx command, object commandParameter)
        {
            Command = command;
            CommandParameter = commandParameter;
            Parameter = commandParameter;
            Weight = command?.Weight ?? 0;
            MenuParent = command?.MenuParent;
            PopupMenuParent = command?.PopupMenuParent;
        }

        public ICommandEx Command { get; }
        public object CommandParameter { get; set; }
        public string UniqueId => Command?.UniqueId;
        public new string LabelTitle { get => _labelTitle ?? Command?.LabelTitle; set => _labelTitle = value; }
        public new PlatformImage SmallImageSource { get => _smallImage ?? Command?.SmallImageSource; set => _smallImage = value; }
        public PlatformImage LargeImageSource { get; set; }
        public double Weight { get; set; }
        public ICommandEx MenuParent { get; set; }
        public ICommandEx PopupMenuParent { get; set; }
        public object UIType { get; set; }
        public ShellKeyGesture Shortcut { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { if (Command != null) Command.CanExecuteChanged += value; }
            remove { if (Command != null) Command.CanExecuteChanged -= value; }
        }

        public bool CanExecute(object parameter) => Command != null && Command.CanExecute(parameter ?? this);

        public void Execute(object parameter) => Command?.Execute(parameter ?? this);

        public override string ToString() => LabelTitle ?? UniqueId ?? base.ToString();
    }

    public static partial class CommandHelpers
    {
        /// The separator placed between groups of commands.
        public static readonly ICommandEx SeparatorItem = new RelayCommandEx(RelayCommandEx.HandleNoOp) { UniqueId = "NI.CommandHelpers:Separator" };

        /// Two commands are the same command when their identifiers match (an instance counts as its command).
        public static bool AreEqual(this ICommandEx command, ICommandEx other)
        {
            if (ReferenceEquals(command, other)) return true;
            if (command == null || other == null) return false;
            return command.UniqueId != null && command.UniqueId == other.UniqueId;
        }

        /// Whether a menu is the command's menu parent, directly or further up.
        public static bool IsMenuAncestor(ICommandEx menu, ICommandEx command)
        {
            var seen = new HashSet<ICommandEx>();
            for (var parent = command?.MenuParent; parent != null && seen.Add(parent); parent = parent.MenuParent)
                if (AreEqual(parent, menu)) return true;
            return false;
        }

        /// Adds a key binding for the command's shortcut.
        public static void Add(this InputBindingCollection bindings, ICommandEx command)
        {
            var shortcut = command?.Shortcut;
            if (bindings == null || shortcut == null) return;
            bindings.Add(new KeyBinding(command, shortcut.Key, ToModifierKeys(shortcut.Modifiers)));
        }

        private static ModifierKeys ToModifierKeys(PlatformModifierKeys keys) =>
            (keys.HasFlag(PlatformModifierKeys.Alt) ? ModifierKeys.Alt : 0)
            | (keys.HasFlag(PlatformModifierKeys.Control) ? ModifierKeys.Control : 0)
            | (keys.HasFlag(PlatformModifierKeys.Shift) ? ModifierKeys.Shift : 0)
            | (keys.HasFlag(PlatformModifierKeys.Windows) ? ModifierKeys.Windows : 0);
    }

    public static partial class CommandExtensions
    {
        internal static event EventHandler RequerySuggested;

        /// Asks every command to re-evaluate whether it can execute (raises their CanExecuteChanged).
        public static void InvalidateRequerySuggested() => RequerySuggested?.Invoke(null, EventArgs.Empty);

        public static T SetUniqueId<T>(this T command, string uniqueId) where T : ICommandEx
        {
            if (command is RelayCommandEx r) r.UniqueId = uniqueId;
            return command;
        }

        private static ShellCommandInstance Instance(ICommandEx command) => command as ShellCommandInstance ?? new ShellCommandInstance(command);

        /// An instance of the command that runs with the given argument.
        public static ShellCommandInstance SetParameter(this ICommandEx command, object parameter)
        {
            var instance = Instance(command);
            instance.CommandParameter = parameter;
            instance.Parameter = parameter;
            return instance;
        }

        public static ShellCommandInstance SetLabelTitle(this ICommandEx command, string labelTitle)
        {
            var instance = Instance(command);
            instance.LabelTitle = labelTitle;
            return instance;
        }

        public static ShellCommandInstance SetWeight(this ICommandEx command, double weight)
        {
            var instance = Instance(command);
            instance.Weight = weight;
            return instance;
        }

        public static T As<T>(this object value) where T : class => value as T;

        /// A separator placed right after (or before) the command, in the same menu.
        public static ShellCommandInstance CreateAdjacentSeparator(this ICommandEx command, bool before)
        {
            const double Offset = 1e-6;
            return new ShellCommandInstance(CommandHelpers.SeparatorItem)
            {
                Weight = (command?.Weight ?? 0) + (before ? -Offset : Offset),
                MenuParent = command?.MenuParent,
                PopupMenuParent = command?.PopupMenuParent
            };
        }
    }

    /// Where commands are placed (menus, tool bars, configuration panes) together with the visual factory that shows them.
    /// Groups nest: what is added while a group is open (until its AddGroup result is disposed) goes into that group.
    public partial interface ICommandPresentationContext
    {
        IEnumerable<IViewModel> Selection { get; }
        ICommandEx Add(ICommandEx command);
        ICommandEx Add(ICommandEx command, ICommandVisualFactory visualFactory);
        bool Remove(ICommandEx command);
        IDisposable AddGroup(ICommandEx groupCommand);
        IDisposable AddGroup(ICommandEx groupCommand, ICommandVisualFactory visualFactory);
    }

    public static partial class CommandPresentationContextExtensions
    {
        /// Whether exactly one item is selected and it is a T.
        public static bool IsSingleSelect<T>(this ICommandPresentationContext context)
        {
            var selection = context?.Selection?.Take(2).ToList();
            return selection != null && selection.Count == 1 && selection[0] is T;
        }

        public static DocumentEditSite GetEditSite(this ICommandPresentationContext context) => (context as ICommandVisualFactoryContext)?.Site;
    }

    public partial interface ICommandVisualFactoryContext : ICommandPresentationContext
    {
        ICompositionHost Host { get; }
        DocumentEditSite Site { get; }
    }

    /// A presentation context that records what is added, as a tree of commands and groups.
    public partial class CommandPresentationContext : ICommandPresentationContext
    {
        public sealed partial class Entry
        {
            internal Entry(ICommandEx command, ICommandVisualFactory visualFactory)
            {
                Command = command;
                VisualFactory = visualFactory;
            }

            public ICommandEx Command { get; }
            public ICommandVisualFactory VisualFactory { get; }
            public List<Entry> Children { get; } = new List<Entry>();
        }

        private readonly List<Entry> _root = new List<Entry>();
        private readonly Stack<List<Entry>> _open = new Stack<List<Entry>>();

        public CommandPresentationContext(IEnumerable<IViewModel> selection = null)
        {
            Selection = selection?.ToList() ?? new List<IViewModel>();
        }

        public IEnumerable<IViewModel> Selection { get; set; }

        /// The top-level entries.
        public IReadOnlyList<Entry> Entries => _root;

        /// Every command added, groups included, in order.
        public IEnumerable<ICommandEx> Commands => Flatten(_root).Select(e => e.Command);

        private static IEnumerable<Entry> Flatten(IEnumerable<Entry> entries) =>
            entries.SelectMany(e => new[] { e }.Concat(Flatten(e.Children)));

        private List<Entry> Current => _open.Count > 0 ? _open.Peek() : _root;

        public ICommandEx Add(ICommandEx command) => Add(command, null);

        public ICommandEx Add(ICommandEx command, ICommandVisualFactory visualFactory)
        {
            Current.Add(new Entry(command, visualFactory));
            return command;
        }

        public bool Remove(ICommandEx command)
        {
            bool removed = false;
            void RemoveFrom(List<Entry> entries)
            {
                removed |= entries.RemoveAll(e => CommandHelpers.AreEqual(e.Command, command)) > 0;
                foreach (var e in entries) RemoveFrom(e.Children);
            }
            RemoveFrom(_root);
            return removed;
        }

        public IDisposable AddGroup(ICommandEx groupCommand) => AddGroup(groupCommand, null);

        public IDisposable AddGroup(ICommandEx groupCommand, ICommandVisualFactory visualFactory)
        {
            var entry = new Entry(groupCommand, visualFactory);
            Current.Add(entry);
            _open.Push(entry.Children);
            return new DisposeAction(() => { if (_open.Count > 0 && ReferenceEquals(_open.Peek(), entry.Children)) _open.Pop(); });
        }
    }

    /// The context a configuration pane or tool bar is built in.
    public partial class CommandVisualFactoryContext : CommandPresentationContext, ICommandVisualFactoryContext
    {
        public CommandVisualFactoryContext(object document, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site, object commandContents, bool isContextMenu)
            : base(selection)
        {
            Document = document;
            Host = host;
            Site = site;
            CommandContents = commandContents as IEnumerable<object> ?? (commandContents == null ? new object[0] : new[] { commandContents });
        }

        public object Document { get; }
        public ICompositionHost Host { get; }
        public DocumentEditSite Site { get; }
        public IEnumerable<object> CommandContents { get; }
    }

    /// Creates the visual that shows a command (implemented by the visual factories).
    public partial interface ICommandVisualFactory
    {
    }

    /// What a visual factory gets when it attaches a command to a visual.
    public partial interface ICommandAttachContext
    {
        IEnumerable<T> QueryService<T>();
    }

    /// A visual that shows a command.
    public partial interface ICommandSourceEx
    {
    }

    /// Asks a view model for the commands of its context menu: they are added to the event arguments themselves.
    public partial class CreateContextMenuRoutedEventArgs : CommandPresentationContext
    {
        public CreateContextMenuRoutedEventArgs(IEnumerable<IViewModel> selection, object viewModelSource) : base(selection)
        {
            ViewModelSource = viewModelSource;
        }

        /// The view model the menu was asked for.
        public object ViewModelSource { get; set; }
        public bool AllowMultipleSelectionContextMenu { get; set; }
    }
}
