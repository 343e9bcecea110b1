/*
 * Gives Prism dialog view models a minimal IDialogAware base with an empty title, closing always
 * allowed, and virtual open and close hooks that subclasses may override.
 */
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;

namespace POS.ViewModels.Dialog
{
    class BaseDialog :BindableBase, IDialogAware
    {
        public string Title => string.Empty;

        public event Action<IDialogResult> RequestClose;

        public virtual bool CanCloseDialog()
        {
            return true;
        }

        public virtual void OnDialogClosed()
        {
            
        }

        public virtual void OnDialogOpened(IDialogParameters parameters)
        {
            
        }
    }
}
