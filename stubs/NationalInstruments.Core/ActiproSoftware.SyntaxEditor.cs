// Stand-in for the third-party library Actipro SyntaxEditor for WPF (ActiproSoftware.Text* and
// ActiproSoftware.Windows.Controls.SyntaxEditor* namespaces), which no package registry serves. Written from the
// plug-in's formula editor (FormulaSyntaxEditor, FormulaLanguage, FormulaCompletionItemService); not Actipro code.
// The text side (languages, documents, services) needs no WPF; the editor is a plain WPF text control.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ActiproSoftware.Text
{
    /// <summary>A language of a text document: a key and a set of services (completion, taggers ...).</summary>
    public partial interface ISyntaxLanguage
    {
        string Key { get; }

        T GetService<T>() where T : class;
    }

    /// <summary>A text document.</summary>
    public partial interface ITextDocument
    {
        string Text { get; set; }

        bool IsReadOnly { get; set; }
    }
}

namespace ActiproSoftware.Text.Implementation
{
    using ActiproSoftware.Text;

    /// <summary>A syntax language whose services are registered by type.</summary>
    public partial class SyntaxLanguage : ISyntaxLanguage
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public SyntaxLanguage(string key)
        {
            Key = key;
        }

        public string Key { get; }

        public void RegisterService<T>(T service) where T : class
        {
            _services[typeof(T)] = service;
        }

        public T GetService<T>() where T : class
        {
            if (_services.TryGetValue(typeof(T), out var service))
            {
                return (T)service;
            }

            return _services.Values.OfType<T>().FirstOrDefault();
        }
    }
}

namespace ActiproSoftware.Text.Tagging.Implementation
{
    /// <summary>Creates a tagger of type <typeparamref name="T"/> for a document.</summary>
    public partial class CodeDocumentTaggerProvider<T> where T : class
    {
        public CodeDocumentTaggerProvider(Type taggerType)
        {
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor
{
    using ActiproSoftware.Text;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation;
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

    /// <summary>How lines wrap in the editor.</summary>
    public enum WordWrapMode
    {
        None,
        Word,
        Character
    }

    /// <summary>The selection of a view.</summary>
    public partial interface ITextSelection
    {
        int StartOffset { get; }

        int EndOffset { get; }

        bool IsZeroLength { get; }
    }

    /// <summary>A view of an editor on its document.</summary>
    public partial interface IEditorView
    {
        SyntaxEditor SyntaxEditor { get; }

        ITextSelection Selection { get; }
    }

    /// <summary>The document of an editor: its text, language and read-only state.</summary>
    public partial class EditorDocument : ITextDocument
    {
        public string Text { get; set; } = string.Empty;

        public bool IsReadOnly { get; set; }

        public ISyntaxLanguage Language { get; set; }
    }

    /// <summary>The routed commands of the editor.</summary>
    public static partial class EditorCommands
    {
        public static RoutedUICommand CutToClipboard { get; } = new RoutedUICommand("Cut", "CutToClipboard", typeof(EditorCommands));

        public static RoutedUICommand CopyToClipboard { get; } = new RoutedUICommand("Copy", "CopyToClipboard", typeof(EditorCommands));
    }

    /// <summary>Creates the adornment manager of type <typeparamref name="T"/> for a view.</summary>
    public partial class AdornmentManagerProvider<T> where T : class
    {
        public AdornmentManagerProvider(Type managerType)
        {
        }
    }

    /// <summary>The code editor: a text box that edits its <see cref="Document"/>.</summary>
    public partial class SyntaxEditor : TextBox, IEditorView
    {
        public SyntaxEditor()
        {
            Document = new EditorDocument();
            IntelliPrompt = new IntelliPromptManager();
            TextChanged += (sender, e) => Document.Text = Text;
        }

        public EditorDocument Document { get; }

        public IIntelliPromptManager IntelliPrompt { get; }

        public bool IsSelectionMarginVisible { get; set; } = true;

        public bool IsMultiLine
        {
            get => AcceptsReturn;
            set => AcceptsReturn = value;
        }

        public WordWrapMode WordWrapMode
        {
            get => TextWrapping == TextWrapping.NoWrap ? WordWrapMode.None : WordWrapMode.Word;
            set => TextWrapping = value == WordWrapMode.None ? TextWrapping.NoWrap : TextWrapping.Wrap;
        }

        public bool CanSplitHorizontally { get; set; } = true;

        public bool CanSplitVertically { get; set; } = true;

        public bool IsDefaultContextMenuEnabled { get; set; } = true;

        SyntaxEditor IEditorView.SyntaxEditor => this;

        ITextSelection IEditorView.Selection => new TextSelection(SelectionStart, SelectionStart + SelectionLength);

        private sealed partial class TextSelection : ITextSelection
        {
            public TextSelection(int start, int end)
            {
                StartOffset = start;
                EndOffset = end;
            }

            public int StartOffset { get; }

            public int EndOffset { get; }

            public bool IsZeroLength => StartOffset == EndOffset;
        }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.EditActions
{
    /// <summary>An editing action that can be bound to a routed command.</summary>
    public abstract partial class EditActionBase
    {
        public virtual bool CanExecute(IEditorView view) => view != null;

        public abstract void Execute(IEditorView view);

        public CommandBinding CreateCommandBinding(ICommand command)
        {
            return new CommandBinding(command,
                (sender, e) => Execute(sender as IEditorView),
                (sender, e) => e.CanExecute = CanExecute(sender as IEditorView));
        }
    }

    /// <summary>Cuts the selection to the clipboard.</summary>
    public partial class CutToClipboardAction : EditActionBase
    {
        public override bool CanExecute(IEditorView view) => view?.SyntaxEditor != null && !view.SyntaxEditor.IsReadOnly;

        public override void Execute(IEditorView view) => view?.SyntaxEditor?.Cut();
    }

    /// <summary>Copies the selection to the clipboard.</summary>
    public partial class CopyToClipboardAction : EditActionBase
    {
        public override void Execute(IEditorView view) => view?.SyntaxEditor?.Copy();
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Adornments.Implementation
{
    /// <summary>Shows a hint text in an empty editor view.</summary>
    public abstract partial class HintAdornmentManager
    {
        protected HintAdornmentManager(IEditorView view)
        {
            View = view;
        }

        public IEditorView View { get; }

        protected abstract string HintText { get; }
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt
{
    /// <summary>An open or closed IntelliPrompt popup (completion list, quick info ...).</summary>
    public partial interface IIntelliPromptSession
    {
        bool IsOpen { get; }
    }

    /// <summary>The IntelliPrompt sessions of an editor.</summary>
    public partial interface IIntelliPromptManager
    {
        IList<IIntelliPromptSession> Sessions { get; }
    }

    /// <summary>Gives the image of a completion item.</summary>
    public partial interface IImageSourceProvider
    {
        ImageSource GetImageSource();
    }

    /// <summary>Gives the description of a completion item.</summary>
    public partial interface IContentProvider
    {
        object GetContent();
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

    /// <summary>An item of a completion list.</summary>
    public partial class CompletionItem
    {
        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider)
            : this(text, imageSourceProvider, descriptionProvider, text, null)
        {
        }

        public CompletionItem(string text, IImageSourceProvider imageSourceProvider, IContentProvider descriptionProvider,
            string autoCompletePreText, string autoCompletePostText)
        {
            Text = text;
        }

        public string Text { get; }

        public override string ToString() => Text;
    }

    /// <summary>Gives a fixed image.</summary>
    public partial class DirectImageSourceProvider : IImageSourceProvider
    {
        public DirectImageSourceProvider(ImageSource imageSource)
        {
            ImageSource = imageSource;
        }

        public ImageSource ImageSource { get; }

        public ImageSource GetImageSource() => ImageSource;
    }

    /// <summary>Gives a description written in Actipro's HTML subset.</summary>
    public partial class HtmlContentProvider : IContentProvider
    {
        public HtmlContentProvider(string htmlSnippet)
        {
            HtmlSnippet = htmlSnippet;
        }

        public string HtmlSnippet { get; }

        public object GetContent() => HtmlSnippet;
    }
}

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation
{
    using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;

    /// <summary>The IntelliPrompt manager of an editor: the sessions opened on it.</summary>
    public partial class IntelliPromptManager : IIntelliPromptManager
    {
        public IList<IIntelliPromptSession> Sessions { get; } = new List<IIntelliPromptSession>();
    }
}
