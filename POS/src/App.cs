/*
 * Starts the application with two single-instance guards and global error logging. At startup a
 * pool-thread task tries to become the named-pipe server and waits for one line from another copy.
 * When that fails, it connects as a client, sends an AppRun message as JSON, and shuts this copy
 * down on the UI thread. UI-thread, unobserved-task and AppDomain exceptions are logged to NLog.
 * CreateShell also takes a named mutex, exits when another process holds it, and otherwise
 * resolves MainWindow.
 */
namespace POS
{
    using Fenlavio;
    using POS.Data.Entity;
    using POS.Common.Extensions;
    using NLog;
    using Prism.DryIoc;
    using Prism.Ioc;
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using POS.Views;
    using POS.Views.Dialog;
    using POS.Views.StatisticsSub;
    using POS.Views.Trade;
    using POS.Views.Windows;
    using POS.ViewModels;
    using POS.ViewModels.Dialog;
    using POS.ViewModels.StatisticsSub;
    using POS.ViewModels.Trade;

    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : PrismApplication
    {
        public App()
        {
            Startup += this.App_Startup;

        }



        private void App_Startup(object sender, StartupEventArgs e)
        {
            var pipeName = "zennedex.pos";

            Task.Run(() =>
            {
                try
                {
                    // With default arguments only one server instance may use this name, so in a
                    // second copy this constructor throws and control drops into the catch, which
                    // is what sends that copy down the client path.
                    NamedPipeServerStream pipeServer = new NamedPipeServerStream(pipeName);
                    // Blocks this pool thread, not the UI, until a client connects; the server
                    // accepts one connection and the task then ends.
                    pipeServer.WaitForConnection();
                    var sr = new StreamReader(pipeServer);
                    // Reads exactly one line, matching the single WriteLine on the client side.
                    var line = sr.ReadLine();
                    AppRun appRun;
                    if (line.TryFromJson(out appRun))
                    {

                    }

                }
                catch (Exception)
                {

                    using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName))
                    {
                        // Waits at most 3000 ms; on timeout it throws out of the catch, so
                        // Shutdown below is not reached and the exception stays on the task.
                        pipeClient.Connect(3000);
                        using (StreamWriter sw = new StreamWriter(pipeClient))
                        {
                            AppRun appRun = new AppRun();
                            sw.WriteLine(appRun.ToJson());
                            // Flush pushes the line through the pipe before the writer and pipe
                            // are disposed.
                            sw.Flush();
                        }
                        pipeClient.Close();
                    }
                    // Shutdown must run on the UI thread; Invoke marshals it there from the pool
                    // thread and waits for it.
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        Application.Current.Shutdown();
                    });
                }
            });


            // Dispatcher unhandled exceptions are on the UI thread, so
            // they come through the WPF Dispatcher. 
            DispatcherUnhandledException += this.App_DispatcherUnhandledException;

            // Task unobserved exceptions do not come through the Dispatcher.
            // The only way to catch these exceptions is through the TaskScheduler.
            TaskScheduler.UnobservedTaskException += this.TaskScheduler_UnobservedTaskException;

            // Non Dispatcher or Task exceptions do not come through the Dispatcher.
            // The only way to catch these exceptions is through the CurrentDomain.
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Handle exceptions on the Dispatcher.
        /// ie. exceptions on the UI thread
        /// </summary>
        /// <param name="sender">The sending Object</param>
        /// <param name="e">The event arguments</param>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                LogManager.GetCurrentClassLogger().Error(e.Exception);
            }
            catch (Exception exception)
            {
                // If logging fails, the logging error is logged instead; a failure here leaves the
                // handler, though finally still marks the event handled.
                LogManager.GetCurrentClassLogger().Error(exception);
            }
            finally
            {
                // The exception is by default not handled. Unhandled exceptions cause the application to quit.
                // This can be changed by setting this property to *True* which will result in the application continuing on.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handle Task exceptions that weren't observed and would
        /// otherwise go unoticed.
        /// </summary>
        /// <param name="sender">The sending Object</param>
        /// <param name="e">The event arguments</param>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                var ex = e.Exception;
                if (ex is not null)
                {
                    LogManager.GetCurrentClassLogger().Error(ex);
                }
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger().Error(exception);
            }
            finally
            {
                // Now indicate that the exception has been observed, 
                // otherwise the exception could be rethrown in a finalizer 
                // thread as we continue. 
                e.SetObserved();
            }
        }

        /// <summary>
        /// Handle exceptions thrown to the CurrentDomain.
        /// This is all other exceptions that don't go through the Dispatcher
        /// or Task Uncaught Exceptions.
        /// </summary>
        /// <param name="sender">The sender of the exception</param>
        /// <param name="e">The exception event</param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This handler can only log; the runtime still ends the process after such an
            // exception.
            try
            {
                // ExceptionObject is typed object and may not be an Exception; the cast then
                // yields null and nothing is logged.
                var ex = e.ExceptionObject as Exception;
                if (ex is not null)
                {
                    LogManager.GetCurrentClassLogger().Error(ex);
                }
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger().Error(exception);
            }
            finally
            {
                 
            }
        }

        /// <summary>
        /// Every page under its NameLocator name with its view model, both dialogs, and the one
        /// customer display.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<LoginView, LoginViewModel>(NameLocator.LoginPage);
            containerRegistry.RegisterForNavigation<HomeView, HomeViewModel>(NameLocator.HomePage);
            containerRegistry.RegisterForNavigation<AuthView, AuthViewModel>(NameLocator.AuthPage);
            containerRegistry.RegisterForNavigation<SetView, SetViewModel>(NameLocator.SetPage);
            containerRegistry.RegisterForNavigation<StatisticsView, POS.ViewModels.StatisticsViewModel>(NameLocator.StatisticsPage);
            containerRegistry.RegisterForNavigation<Overview, OverviewViewModel>(NameLocator.OverviewSubPage);
            containerRegistry.RegisterForNavigation<Detail, DetailViewModel>(NameLocator.DetailSubPage);
            containerRegistry.RegisterForNavigation<Retail, RetailViewModel>(NameLocator.RetailSubPage);
            containerRegistry.RegisterForNavigation<Statistics, POS.ViewModels.StatisticsSub.StatisticsViewModel>(NameLocator.StatisticsSubPage);
            containerRegistry.RegisterForNavigation<SyncView, SyncViewModel>(NameLocator.SyncPage);
            containerRegistry.RegisterForNavigation<VisionView, VisionViewModel>(NameLocator.CashRegisterPage);
            containerRegistry.RegisterForNavigation<VisionVideoView, VisionVideoViewModel>(NameLocator.VisionSubPage);
            containerRegistry.RegisterForNavigation<VisionArtificialView, VisionArtificialViewModel>(NameLocator.VisionArtificialSubPage);
            containerRegistry.RegisterDialog<MsgBoxDialog, MsgBoxViewModel>(NameLocator.MsgBoxDialog);
            containerRegistry.RegisterDialog<FoodEditDialog, FoodEditViewModel>(NameLocator.FoodEditBoxDialog);
            containerRegistry.RegisterSingleton<VisionAnnexeWindow>();
        }

        private static Mutex? mutex;

        protected override Window? CreateShell()
        {
            // initiallyOwned is true, and createdNew reports whether this call created the named mutex;
            // false means another process already holds that name.
            // The field keeps the mutex, and so the name, held for as long as the app runs.
            mutex = new(true, "zennedex-pos-ai", out bool createdNew);
            if (createdNew == false)
            {
                MessageBox.Show("程序已启动！");
                // Exit ends the process at once; the return only satisfies the signature.
                Environment.Exit(0);
                return null;
            }

            return Container.Resolve<MainWindow>();
        }
    }
}
