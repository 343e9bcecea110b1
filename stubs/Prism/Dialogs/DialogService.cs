// Stand-in for Prism (Prism.Services.Dialogs.DialogService and its dialog window), written for
// the POS program.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Shows registered dialogs. The view registered under the name is resolved from the
    /// container and given its view model, which must be IDialogAware. The view becomes the
    /// content of a modal window owned by the active window, sized to the view and titled with
    /// the view model's Title (kept in step while the dialog is open). When the view model raises
    /// RequestClose and CanCloseDialog agrees, the window closes, OnDialogClosed runs, and then
    /// the callback gets the result. A window closed any other way reports Cancel.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly IContainerProvider container;

        public DialogService(IContainerProvider container)
        {
            this.container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            // Windows belong to the UI thread; a worker thread waits there until the dialog ends.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => ShowDialog(name, parameters, callback));
                return;
            }

            var view = container.Resolve(typeof(object), name) as FrameworkElement
                ?? throw new InvalidOperationException($"The dialog '{name}' is not a FrameworkElement.");
            ViewModelLocator.AutoWireIfUnset(view);
            var dialog = view.DataContext as IDialogAware ?? view as IDialogAware
                ?? throw new InvalidOperationException($"Neither the dialog '{name}' ({view.GetType()}) nor its DataContext implements IDialogAware.");

            IDialogResult result = null;
            Window window = null;
            void OnRequestClose(IDialogResult requested)
            {
                if (window == null)
                {
                    // Asked while opening: the window is then not shown at all.
                    if (dialog.CanCloseDialog())
                        result = requested;
                    return;
                }
                result = requested;
                window.Close();
            }

            dialog.RequestClose += OnRequestClose;
            try
            {
                dialog.OnDialogOpened(parameters ?? new DialogParameters());
                if (result == null)
                {
                    window = CreateWindow(view, dialog);
                    window.Closing += (sender, e) =>
                    {
                        if (!dialog.CanCloseDialog())
                        {
                            e.Cancel = true;
                            result = null;
                        }
                    };
                    window.ShowDialog();
                    window.Content = null;
                }
            }
            finally
            {
                dialog.RequestClose -= OnRequestClose;
            }

            dialog.OnDialogClosed();
            callback?.Invoke(result ?? new DialogResult(ButtonResult.Cancel));
        }

        private static Window CreateWindow(FrameworkElement view, IDialogAware dialog)
        {
            var owner = FindOwner();
            var window = new Window
            {
                Content = view,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            };
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)) { Source = dialog, Mode = BindingMode.OneWay });
            return window;
        }

        private static Window FindOwner()
        {
            var application = Application.Current;
            if (application == null)
                return null;

            var owner = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application.MainWindow;
            return owner != null && owner.IsVisible ? owner : null;
        }
    }
}
