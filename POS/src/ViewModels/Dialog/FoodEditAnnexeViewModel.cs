/*
 * Backs the dialog where staff correct a recognised dish. On open it receives the dish record and
 * its camera image, shows the current match, and offers two candidate lists: the AI's similar
 * dishes and the current meal's dishes from MealManager.GetPlatoon. CandidateCommand switches
 * between the lists. Picking NewMatch enables Confirm, which closes the dialog with OK and the
 * chosen dish; CacleCommand closes it with Cancel and no parameters.
 */
using POS.Common.Write;
using POS.Core.Video;
using POS.Data.DB;
using POS.Data.Entity;
using POS.Data.Response;
using POS.Windows.Extensions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace POS.ViewModels.Dialog
{
    class FoodEditAnnexeViewModel : BindableBase, IDialogAware
    {
        public string Title => "修改菜品";
        //AI菜品匹配
        public List<MatchInformation> AIMatchs { get; set; }

        //当餐菜品
        public List<MatchInformation> PlatoonMatchs { get; set; }

        //当前菜品
        private List<MatchInformation> _MatchList;

        public List<MatchInformation> MatchList
        {
            get { return _MatchList; }
            set { SetProperty(ref _MatchList, value, "MatchList"); }
        }



        private MatchInformation _NowMatch;

        public MatchInformation NowMatch
        {
            get { return _NowMatch; }
            set { SetProperty(ref _NowMatch, value, "NowMatch"); }
        }

        private MatchInformation _NewMatch;

        public MatchInformation NewMatch
        {
            get { return _NewMatch; }
            set
            {
                SetProperty(ref _NewMatch, value, "NewMatch");
                // Re-evaluates Confirm so the button becomes enabled only once a replacement is
                // chosen.
                ConfirmCommand?.RaiseCanExecuteChanged();
            }
        }

        private ImageSource _Image;

        public ImageSource Image
        {
            get { return _Image; }
            set { SetProperty(ref _Image, value, "Image"); }
        }

        private string _PlatoonTitle;

        public string PlatoonTitle
        {
            get { return _PlatoonTitle; }
            set { SetProperty(ref _PlatoonTitle, value, "PlatoonTitle"); }
        }


        public event Action<IDialogResult> RequestClose;


        public DelegateCommand ConfirmCommand { get; }

        public DelegateCommand CacleCommand { get; }

        public DelegateCommand<bool?> CandidateCommand { get; }

        public FoodEditAnnexeViewModel()
        {
            ConfirmCommand = new DelegateCommand(ExecuteConfirmCommand, CanExecuteConfirmCommand);
            CacleCommand = new DelegateCommand(ExecuteCacleCommand);
            CandidateCommand = new DelegateCommand<bool?>(ExecuteCandidateCommand);
        }

        private void ExecuteCandidateCommand(bool? IsChecked)
        {
            // Checked shows the AI list; unchecked or null shows the meal list, with a title
            // matching the list shown.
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

        private void ExecuteConfirmCommand()
        {
            // The chosen dish's dish_id is returned under "ciid" and the whole match under
            // "toMatch". CanExecuteConfirmCommand guarantees NewMatch is set here.
            var par = new DialogParameters();
            par.Add("ciid", NewMatch.dish_id);
            par.Add("toMatch", NewMatch);
            RequestClose?.Invoke(new DialogResult(ButtonResult.OK, par));
        }

        private bool CanExecuteConfirmCommand()
        {
            return NewMatch != null;
        }

        private void ExecuteCacleCommand()
        {
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }


        public bool CanCloseDialog()
        {
            return true;
        }
        private DishInfoModel dish_Information;
        public void OnDialogClosed()
        {

        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Expects the caller to pass the DishInfoModel under "dish" and the tray crop bitmap
            // under "bitmap".
            dish_Information = parameters.GetValue<DishInfoModel>("dish");
            var bitmap = parameters.GetValue<System.Drawing.Bitmap>("bitmap");
            Image = bitmap.ToBitmapImage();
            // With no active match, a placeholder named as an unrecognised dish is shown with
            // similarity 0.
            if (dish_Information.Active == null)
            {
                NowMatch = new MatchInformation
                {
                    dish_name = "未识别菜品",
                    similarity = 0
                };
            }
            else
            {
                NowMatch = dish_Information.Active;
            }

            AIMatchs = dish_Information.MatchList;
            PlatoonMatchs = new List<MatchInformation>();
            var platoons = Core.MealManager.GetPlatoon();

            if (platoons != null)
                foreach (var item in platoons)
                {
                    // Each meal dish reuses the AI similarity when the AI list holds the same
                    // dish_id, otherwise 0. For example, if the AI rates dish 12 at 0.83 and the
                    // meal has dishes 12 and 40, the meal list shows 12 at 0.83 and 40 at 0.
                    var match = AIMatchs.Find(x => x.dish_id == item.CI_ID);
                    PlatoonMatchs.Add(new MatchInformation
                    {
                        dish_id = item.CI_ID,
                        dish_name = item.CI_NAME,
                        similarity = match?.similarity ?? 0,
                    });
                }


            // The dialog opens on the meal list.
            ExecuteCandidateCommand(false);
        }
    }
}
