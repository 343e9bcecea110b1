/*
 * Backs the generic message dialog. Prism's dialog service creates it, calls OnDialogOpened with
 * the parameters MsgBox.ShowDialog built, and listens on RequestClose. Both buttons close the
 * dialog at once with OK or Cancel, and CanCloseDialog never blocks closing.
 */
using POS.Message;
using System;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using POS.Model;
using Prism.Regions;
using Prism.Services.Dialogs;


namespace POS.ViewModels.Dialog
{
    class MsgBoxViewModel : BindableBase, IDialogAware
    {

        public event Action<IDialogResult> RequestClose;

        #region 2个DelegateCommand 1个属性
        /// <summary>
        /// 确定按钮 - 命令
        /// </summary>
        public DelegateCommand ConfirmCommand { get; private set; }

        /// <summary>
        /// 取消按钮 - 命令
        /// </summary>
        public DelegateCommand CacleCommand { get; private set; }

        /// <summary>
        /// Default title, shown only until OnDialogOpened overwrites it with the "title" parameter.
        /// </summary>
        private string _Title = "提示";
        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }
        #endregion


        private string _Content;
        public string Content
        {
            get { return _Content; }
            set { SetProperty(ref _Content, value); }
        }

        /// <summary>
        /// Neither command has a CanExecute check, so both buttons are always enabled.
        /// </summary>
        public MsgBoxViewModel()
        {
            ConfirmCommand = new DelegateCommand(ExecuteConfirmCommand);
            CacleCommand = new DelegateCommand(ExecuteCacleCommand);
        }


        /// <summary>
        /// 确定
        /// </summary>
        private void ExecuteConfirmCommand()
        {
            // OK is raised with no parameters, so a caller learns only which button was pressed.
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK));
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void ExecuteCacleCommand()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        /// <summary>
        /// 是否关闭为感兴趣 true可关闭
        /// </summary>
        /// <returns></returns>
        public bool CanCloseDialog()
        {
            return true;
        }

        /// <summary>
        /// 弹框关闭时调用
        /// </summary>
        public void OnDialogClosed()
        {
        }

        /// <summary>
        /// 弹框打开时调用 参数传递建议用局部变量来
        /// </summary>
        /// <param name="parameters"></param>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            // The keys "title" and "content" must match the keys MsgBox.ShowDialog adds.
            Title = parameters.GetValue<string>("title");
            Content = parameters.GetValue<string>("content");
        }
    }
}
