/*
 * Lets the user replace the dish the camera recognised for one item. OnDialogOpened receives the
 * recognised dish and its image. It builds two candidate lists: the recognition's similar matches,
 * and the current meal's dishes, scored from those matches. The similar list is shown first.
 * MenuCommand or CandidateCommand change which list MatchList shows, and the view sets NewMatch.
 * ConfirmCommand is enabled only once NewMatch is set, and it closes the dialog returning the
 * chosen match.
 */
using POS.Data.DB;
using POS.Data.Entity;
using POS.Core;
using POS.Model;
using POS.Message;
using POS.Windows.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using POS.Core.Dish.Vision;
using Fenlavio.Entity;

namespace POS.ViewModels.Dialog
{
    class FoodEditViewModel : BindableBase, IDialogAware
    {
        public string Title => "修改菜品";

        /// <summary>
        /// Holds the same list instance as AIMatchs or PlatoonMatchs, or a filtered copy, not a
        /// snapshot.
        /// </summary>
        private List<MatchInformation> _MatchList;
        public List<MatchInformation> MatchList
        {
            get { return _MatchList; }
            set { SetProperty(ref _MatchList, value); }
        }

        /// <summary>
        /// The dish recognised before editing, shown for reference; confirm does not return it.
        /// </summary>
        private MatchInformation _NowMatch;
        public MatchInformation NowMatch
        {
            get { return _NowMatch; }
            set { SetProperty(ref _NowMatch, value); }
        }

        private MatchInformation _NewMatch;
        public MatchInformation NewMatch
        {
            get { return _NewMatch; }
            // Re-evaluates CanExecuteConfirmCommand so the confirm button turns on once a dish is
            // picked and off if the selection is cleared.
            set { SetProperty(ref _NewMatch, value); ConfirmCommand?.RaiseCanExecuteChanged(); }
        }


        public event Action<IDialogResult> RequestClose;

        #region 3个DelegateCommand 2个属性【确定 取消 候选 图像 标题】
        /// <summary>
        /// 确定按钮 - 命令
        /// </summary>
        public DelegateCommand ConfirmCommand { get; private set; }

        /// <summary>
        /// 取消按钮 - 命令
        /// </summary>
        public DelegateCommand CacleCommand { get; private set; }

        /// <summary>
        /// 切换相似菜品/当餐菜品
        /// </summary>
        public DelegateCommand<bool?> CandidateCommand { get; private set; }


        private ImageSource _Image;
        public ImageSource Image
        {
            get => _Image;
            set { SetProperty(ref _Image, value); }
        }

        private string _PlatoonTitle;
        public string PlatoonTitle
        {
            get => _PlatoonTitle;
            set { SetProperty(ref _PlatoonTitle, value); }
        }
        #endregion

        private VideoDishInfo dish_Information;


        private ObservableCollection<tf_erp_point_sale> _PointSaleList = new ObservableCollection<tf_erp_point_sale>();
        public ObservableCollection<tf_erp_point_sale> PointSaleList
        {
            get => _PointSaleList;
            set { SetProperty(ref _PointSaleList, value); }
        }

        public DelegateCommand<string> MenuCommand { get; set; }

        public FoodEditViewModel()
        {
            ConfirmCommand = new DelegateCommand(ExecuteConfirmCommand, CanExecuteConfirmCommand);
            CacleCommand = new DelegateCommand(ExecuteCacleCommand);
            CandidateCommand = new DelegateCommand<bool?>(ExecuteCandidateCommand);
            MenuCommand = new DelegateCommand<string>(ExecuteMenuCommand);

        }

        private void ExecuteMenuCommand(string menu)
        {
            // The two fixed labels select a whole list; any other string is treated as a
            // point-sale key.
            if (menu == "相似菜品")
            {
                MatchList = AIMatchs;
            }
            else if (menu == "当餐菜品")
            {
                MatchList = PlatoonMatchs;
            }
            else
            {
                List<tf_erp_point_sale_commodity> teps = PointManager.GetByTeps(menu);
                // Keeps only current-meal dishes whose dish_id equals a CI_ID among the
                // commodities returned for that key, so a dish not in the current meal never
                // appears here.
                MatchList = PlatoonMatchs.FindAll(x => teps.Exists(y => y.CI_ID == x.dish_id));
            }

        }

        private void ExecuteCandidateCommand(bool? IsChecked)
        {
            // A null IsChecked falls to the current-meal branch, the same as false.
            if (IsChecked == true)
            {
                MatchList = AIMatchs;
                PlatoonTitle = "当前菜品为相似菜品";
            }
            else
            {
                MatchList = PlatoonMatchs;
                PlatoonTitle = "当前菜品为当餐菜品";
            }
        }

        public List<MatchInformation> AIMatchs { get; set; }
        public List<MatchInformation> PlatoonMatchs { get; set; }

        /// <summary>
        /// 确定
        /// </summary>
        private void ExecuteConfirmCommand()
        {
            DialogParameters parameter = new DialogParameters();
            // The caller receives the dish id under "ciid" and the whole match under "toMatch".
            parameter.Add("ciid", NewMatch.dish_id);
            parameter.Add("toMatch", NewMatch);


            RequestClose?.Invoke(new DialogResult(ButtonResult.OK, parameter));
        }
        private bool CanExecuteConfirmCommand()
        {
            return NewMatch != null;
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
            dish_Information = parameters.GetValue<VideoDishInfo>("dish");
            System.Drawing.Bitmap bitmap = parameters.GetValue<System.Drawing.Bitmap>("bitmap");
            // The "dish" and "bitmap" parameters are both needed here; the image is converted for
            // WPF once and not updated afterwards.
            Image = bitmap.ToBitmapImage();

            // With no active recognition, a match named 未识别菜品 with similarity 0 is used, so the
            // view always has a current dish to show.
            if (dish_Information.Active == null)
            {
                NowMatch = new MatchInformation() { dish_name = "未识别菜品", similarity = 0f };
            }
            else
            {
                NowMatch = dish_Information.Active;
            }

            // Must be set before the loop below, which reads similarity scores from it.
            AIMatchs = dish_Information.Match_Information_Array;


            PlatoonMatchs = new List<MatchInformation>();

            var currentPlatoonRecords = MealManager.GetPlatoon();

            // A null meal result leaves PlatoonMatchs empty rather than null, so the current-meal
            // list then shows nothing.
            if (currentPlatoonRecords != null)
            {
                foreach (var item in currentPlatoonRecords)
                {
                    // Each current-meal dish takes its score from the similar match with the same
                    // id. If CI_ID 12 appears in AIMatchs with 0.87, its entry gets 0.87; if it
                    // does not appear, the score is 0.
                    var pm = AIMatchs.Find(x => x.dish_id == item.CI_ID);

                    PlatoonMatchs.Add(new MatchInformation()
                    {
                        dish_id = item.CI_ID,
                        dish_name = item.CI_NAME,
                        similarity = pm?.similarity ?? 0

                    });
                }
            }


            PointSaleList = new ObservableCollection<tf_erp_point_sale>(PointManager.GetAll());


            // Runs last so both lists are ready; the dialog opens on the similar-dish list.
            ExecuteMenuCommand("相似菜品");

        }
    }
}
