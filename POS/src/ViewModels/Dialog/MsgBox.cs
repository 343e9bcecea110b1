/*
 * Static helpers that let any code show the message dialog or toggle a loading prompt without
 * holding a view model. ShowDialog passes a title and content through Prism dialog parameters to
 * MsgBoxViewModel. ShowTips and CloseTips publish a LoadingEvent over the shared _eventAggregator,
 * which must be assigned before either is called.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using POS.Message;
using POS.Model;


namespace POS.ViewModels.Dialog
{
    public class MsgBox
    {
        /// <summary>
        /// 订阅事件
        /// </summary>
        public static IEventAggregator _eventAggregator { get; set; }

        /// <summary>
        /// 显示提示
        /// </summary>
        /// <param name="content"></param>
        public static void ShowDialog(string content) => ShowDialog(content, "提示");
        public static void ShowDialog(string content, string title)
        {
            var parameter = new DialogParameters();
            parameter.Add("title", title);
            parameter.Add("content", content);
            // The callback is null, so whether the user pressed OK or Cancel is never read here.
            ContainerLocator.Container.Resolve<IDialogService>()
                .ShowDialog(NameLocator.MsgBoxDialog, parameter, null);
        }

        /// <summary>
        /// 显示加载图
        /// </summary>
        /// <param name="content"></param>
        public static void ShowTips(string content)
        {
            _eventAggregator.GetEvent<LoadingEvent>().Publish(new LoadingEventArgs()
            {
                Msg = content,
                IsShow = true
            });
        }
        /// <summary>
        /// 关闭图
        /// </summary>
        public static void CloseTips()
        {
            // Empty args leave IsShow and Msg at their defaults, which is what tells subscribers
            // to hide the prompt.
            _eventAggregator.GetEvent<LoadingEvent>().Publish(new LoadingEventArgs());
        }
    }
}
