using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyvimex;
using Cyvimex.Common;
using static DorveRex.Core.Dependentor;
using Cyvimex.Core;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;
using Xamarin.Essentials;

namespace DorveRex.Core
{
    public class ModulesVCCompact : ProfileToolbarCommandsVC<IDBMultiProfileService>
    {
        protected ModulesVM model;

        private NotificationContract notificationToShow;

        INotifyPageStateChanged modulesScreen;

        public ModulesVCCompact(IViewLoader viewLoader, IDBMultiProfileService dbService) : base(viewLoader, dbService)
        {
        }

        public object InitializeScreen(Profile profile, NotificationContract notificationToShow = null, QuickAddActionType quickAddAction = QuickAddActionType.Undefined)
        {
            this.notificationToShow = notificationToShow;
            model = new ModulesVM(this.dbService, profile);
            model.SystemMessageBannerCommand = new Command(x => AboutSelected(this, null));
            model.ShowPhotoGalleryScreen += ShowGalleryScreen;
            model.ShowGuestbookScreen += ShowGuestbookScreen;
            model.ShowProfileCalendar += ShowProfileCalendar;
            model.ShowProfileMessages += OnShowProfileMessages;
            model.ShowProfileSettingsScreen += ShowProfileSettingsScreen;
            model.SwitchLockMode += SwitchLockMode;
            model.ShowCarersScreen += ShowCarersScreen;
            model.VideoCallScreen += VideoCallScreen;
            model.ShowExpiringTrialPeriodInfo += ShowExpiringTrialPeriodInfo;
            model.ShowLicencePaymentScreen += ShowLicencePaymentScreen;
            model.CloseLicenceExpiredView += CloseLicenceExpiredView;
            model.ShowInfoCards += ShowInfoCards;
            model.ToolbarMoreSelected += OnToolbarMoreSelected;
            model.GoToPaymentClicked += ShowPaymentScreen;
            model.ShowCommLogClicked += Model_ShowCommLogClicked;
            model.ShowEventDetails += ShowEventDetails;
            model.ShowMessagesDetails += ShowMessagesDetails;
            model.ShowLifeStoryClicked += ShowLifeStoryScreen;
            model.ShowMessageDialog += Model_ShowMessageDialog;
            model.AddCarerAction += OnAddCarerAction;
            model.AddCommLogAction += async (object o, SingleProfileEventArgs e) => await OnAddCommLogAction(o, e);
            model.AddPhotoAction += OnAddPhotoAction;
            model.ShowBasicInfoClicked += ShowBasicInfoView;
            model.ShowADLClicked += ShowADLView;
            model.ShowIndividualPlanClicked += ShowIndividualPlanView;
            model.ShowGenerateCodeScreen += ShowGenerateCodeScreen;
            model.ShowEventImagesClicked += ShowEventImagesView;
            model.OnShowProgress += ShowProgress;

            bool goingBack = false;
            model.CancelCommand = new Command(p =>
            {
                if (!goingBack)
                {
                    goingBack = true; // Preliminary fix until we can reproduce the viewloader stack problem.

#if !LDDCSP
                    if (!Configuration.Current.DesktopView)
                    {
                        VideoContactListener.Instance.StopListening();
                    }
#endif

                    viewLoader.DissmisCurrentPage();
                }
            }, p => !goingBack);

            modulesScreen = viewLoader.CreateModulesScreenCompact();
            viewLoader.BindModel(modulesScreen, model);
            modulesScreen.Appearing += PageAppearing;
            modulesScreen.Disappearing += PageDisappearing;

            viewLoader.NavigateTo(modulesScreen);

            if (notificationToShow != null)
            {
                switch (notificationToShow.Type)
                {
                    case NotificationContract.NotificationType.Assistance:
                    case NotificationContract.NotificationType.MissingEvent:
                        ShowProfileCalendar(model.Profile, notificationToShow);
                        break;
                    case NotificationContract.NotificationType.Visit:
                        ShowGuestbookScreen();
                        break;
                    case NotificationContract.NotificationType.Journal:
                        Model_ShowCommLogClicked(this, new ProfileEventArgs { Profile = model.Profile });
                        break;
                    default:
                        break;
                }
            } 
            else
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    if (quickAddAction == QuickAddActionType.AddCameraPhoto || quickAddAction == QuickAddActionType.AddGalleryPhoto || quickAddAction == QuickAddActionType.AddPhoto)
                    {
                        ShowGalleryScreen(quickAddAction);
                    }
                    else if (quickAddAction == QuickAddActionType.NavigateToUsers)
                    {
                        ShowCarersScreen();
                    }
                });
            }

            return modulesScreen;
        }

        private void ShowProgress(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            ProgressVC vc = new ProgressVC(viewLoader, dbService.SelectProfile(e.Profile.Id));
            vc.InitializeScreen(e.Profile);
        }

        private void ShowGenerateCodeScreen(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            var screen = viewLoader.CreateGenerateCodePage();
            var model = new GenerateCodeVM(() => viewLoader.DissmisCurrentPage(),
                                                () => this.dbService.GetDisplaySetupCode(this.model.Profile.DefaultSingleProfile.Id),
                                                this.model.Profile.InstitutionProfile
                                                );


            viewLoader.BindModel(screen, model);
            
            viewLoader.NavigateTo(screen);
        }

        private void OnToolbarMoreSelected(object sender, EventArgs e)
        {
            model.QuickAddActionViewVisible = false;
            ToolbarMoreSelected(sender, e);
        }

        private void OnAddPhotoAction(object sender, EventArgs e)
        {
            model.QuickAddActionViewVisible = false;
            ShowGalleryScreen(QuickAddActionType.AddPhoto);
        }

        private void OnAddCarerAction(object sender, EventArgs e)
        {
            model.QuickAddActionViewVisible = false;
            ShowCarersScreen(QuickAddActionType.AddCarer);
        }

        private async Task OnAddCommLogAction(object sender, SingleProfileEventArgs e)
        {
            model.QuickAddActionViewVisible = false;
            await ShowAddCommLogScreen(sender, e);
        }

        private void Model_ShowMessageDialog(object sender, ShowInfoDialogEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (string.IsNullOrEmpty(e.CancelText))
                {
                    viewLoader.ShowAlertDialog(e.Title, e.Message, e.OkBtnText);
                }
                else
                {
                    viewLoader.ShowConfirmDialog(e.Title, e.Message, e.OkBtnText, e.CancelText).ContinueWith(t =>
                    {
                        if (t.Result && e.OkAction != null)
                        {
                            e.OkAction();
                        }
                    });
                }
            });
        }

        private void ShowBasicInfoView(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            BasicInfoVC vc = new BasicInfoVC(viewLoader, dbService.SelectProfile(e.Profile.Id));
            vc.InitializeScreen(e.Profile);
        }

        private void ShowADLView(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            ADLVC vc = new ADLVC(viewLoader, dbService.SelectProfile(e.Profile.Id));
            vc.InitializeScreen(e.Profile);
        }

        private void ShowIndividualPlanView(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            IndividualPlanVC vc = new IndividualPlanVC(viewLoader, dbService.SelectProfile(e.Profile.Id));
            vc.InitializeScreen(e.Profile);
        }

        private void ShowLifeStoryScreen(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            if (model.Profile == null)
                return;
            LifeStoryVC vc = new LifeStoryVC(viewLoader, dbService.SelectProfile(e.Profile.Id));
            vc.InitializeScreen(e.Profile);
        }

        private void ShowEventImagesView(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            EventImagesVM vm = new EventImagesVM(dbService, e.Profile, new Command(async p =>
            {
                List<string> items = new List<string>();
                Dictionary<string, EventHandler> actionMap = new Dictionary<string, EventHandler>();
                if (!dbService.UsingDeviceUser)
                {
                    items.Add(AppResources.ProfilesHome);
                    items.Add(AppResources.MyDetails);
                    items.Add(AppResources.About);
                    items.Add(AppResources.Logout);
                    items.Add(AppResources.SwitchUser);

                    actionMap.Add(AppResources.MyDetails, SettingsSelected);
                    actionMap.Add(AppResources.ProfilesHome, ProfilesHomeSelected);
                    actionMap.Add(AppResources.About, AboutSelected);
                    actionMap.Add(AppResources.Logout, LogoutSelected);
                    actionMap.Add(AppResources.SwitchUser, SwitchUserSelected);
                }
                else
                {
                    items.Add(AppResources.About);
                    items.Add(AppResources.StopUsingDisplayProfile);

                    actionMap.Add(AppResources.StopUsingDisplayProfile, async (object o, EventArgs x) => {
                        if (viewLoader.Navigating) return;
                        await ApplicationController.Instance.LogoutDeviceUser(dbService, false, false);
                    });
                    actionMap.Add(AppResources.About, AboutSelected);
                }

               var res =  viewLoader.ShowActionSheetDialog(AppResources.SelectAnAction, AppResources.Cancel, null, items.ToArray());

                await res;
                EventHandler action;
                if (!string.IsNullOrEmpty(res.Result) && actionMap.TryGetValue(res.Result, out action))
                {
                    action(sender, e);
                }
            }), new Utility.ImagePicker());
            vm.CancelCommand = new Command(p => {
                vm.OnShowInfoDialog -= Model_ShowMessageDialog;
                viewLoader.DissmisCurrentPage();
            });
            vm.OnShowInfoDialog += Model_ShowMessageDialog;

            var screen = viewLoader.CreateEventImagesPage();
            viewLoader.BindModel(screen, vm);
            vm.Initialize().ContinueWith(t =>
            {
                
            });
            viewLoader.NavigateTo(screen);
        }

        private void ShowMessagesDetails(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            if (model.Profile == null)
                return;

            model.QuickAddActionViewVisible = false;
            ShowProfileMessagesScreen(QuickAddActionType.AddNote);
        }

        private void ShowProfileMessagesScreen(QuickAddActionType? quickAddAction = null)
        {
            ProfileMessagesVCCompact vc = new ProfileMessagesVCCompact(viewLoader, dbService);
            vc.InitializeScreen(model.Profile, quickAddAction);
        }

        private void ShowEventDetails(object sender, SingleProfileEventArgs<EventVM> e)
        {
            if (viewLoader.Navigating)
                return;

            if(model.Profile == null)
                return;

            model.QuickAddActionViewVisible = false;
            ShowProfileCalendar(model.Profile, null, e.Parameter?.EventType == EventTypes.Call ? QuickAddActionType.AddCallEvent : QuickAddActionType.AddEvent);
        }

        private void Model_ShowCommLogClicked(object sender, ProfileEventArgs e)
        {
            CommunicationLogVC vc = new CommunicationLogVC(screen => viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(screen, true)), viewLoader, dbService);
            vc.InitializeScreen(e.Profile, true, dbService.UserId);
        }

        private void ProfilesHomeClicked(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;
#if !LDDCSP
            VideoContactListener.Instance.StopListening();
#endif
            viewLoader.DissmisCurrentPage();
        }

        private void ShowInfoCards(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            InfoCardListVCCompact vc = new InfoCardListVCCompact(viewLoader, dbService);
            vc.InitializeScreen(e.Profile);
        }

        private void CloseLicenceExpiredView(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            viewLoader.DissmisCurrentPage();
        }

        private void ShowLicencePaymentScreen(object sender, object e)
        {
            if (e is PaymentVM)
            {
                if (viewLoader.Navigating)
                    return;

                PaymentVC vc = new PaymentVC(viewLoader, dbService.SelectDefaultSingleProfile());
                vc.LicenceModified += (s, arg) =>
                {
                    viewLoader.DissmisCurrentPage();
                };
                vc.InitializeScreen(e as PaymentVM);
            }
            else
            {
                Browser.OpenAsync(e as string, BrowserLaunchMode.SystemPreferred).ContinueWith(t => {});
            }
        }

        protected void ShowPaymentScreen(object sender, SingleProfileEventArgs e)
        {
            if (!Dependentor.Platform.GlobalInstance.IsWindows)
            {
                ShowLicencePaymentScreen(sender, new PaymentVM(dbService.SelectDefaultSingleProfile()));
            }
            else
            {
                ShowLicencePaymentScreen(sender, Configuration.Current.WebAppPath);
            }
        }

        private void ShowExpiringTrialPeriodInfo(object sender, string e)
        {
            viewLoader.ShowAlertDialog(AppResources.TrialPeriod, e, AppResourcesDisplay._OK);
        }

        private void ShowGalleryScreen(QuickAddActionType? quickAddAction)
        {
            if (viewLoader.Navigating && !quickAddAction.HasValue)
                return;

            model.QuickAddActionViewVisible = false;
            GalleryPreviewVC vc = new GalleryPreviewVC(screen => viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(screen, true)), viewLoader, dbService);
            vc.InitializeScreen(model.Profile, quickAddAction);
        }


        protected void ShowGalleryScreen(object sender, EventArgs e)
        {
            ShowGalleryScreen(null);
        }

        protected void ShowGuestbookScreen(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            ShowGuestbookScreen();
        }

        protected void ShowGuestbookScreen()
        {
            GuestbookVC vc = new GuestbookVC(dbService, screen => viewLoader.NavigateTo(viewLoader.EnvelopeViewInPage(screen, true)), viewLoader);
            vc.InitializeScreen(model.Profile);
        }

        private void ShowProfileCalendar(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            ShowProfileCalendar(e.Profile);
        }

        private void ShowProfileCalendar(Profile profile, NotificationContract notificationToShow = null, QuickAddActionType? quickAddAction = null)
        {
            var vc = new ProfileCalendarVCCompact(viewLoader, dbService);
            vc.InitializeScreen(profile, notificationToShow, quickAddAction);
        }

        private void OnShowProfileMessages(object sender, ProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            if (model.Profile == null)
                return;

            ShowProfileMessagesScreen();
        }

        protected void ShowProfileSettingsScreen(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            ProfileSettingsVC vc = new ProfileSettingsVC(viewLoader, dbService.SelectProfile(e.Profile));
            vc.OnProfileDeleted += OnProfileDeleted;
            vc.InitializeScreen();
        }

        public void OnProfileDeleted()
        {
            modulesScreen.Appearing -= this.PageAppearing;
            viewLoader.PopToPage(modulesScreen, true);
#if !LDDCSP
            VideoContactListener.Instance.StopListening();
#endif
        }

        protected void SwitchLockMode(object sender, EventArgs e)
        {
            if (viewLoader.Navigating)
                return;
            ApplicationController.Instance.SwitchLockMode().ContinueWith(t =>
            {
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    this.model.RefreshModel();
                });
               
            });
        }



        private void ShowCarersScreen(QuickAddActionType? quickAddAction = null)
        {
            if (viewLoader.Navigating)
                return;
            CarersListVCCompact vc = new CarersListVCCompact(viewLoader, dbService);
            vc.InitializeScreen(model.Profile, quickAddAction);
        }

        private async Task ShowAddCommLogScreen(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
            {
                return;
            }

            if (Configuration.Current.DisplayOnly)
            {
                ProfileAddCommLogLoginVC loginPage = new ProfileAddCommLogLoginVC(viewLoader, dbService.SelectProfile(e.Profile), modulesScreen);
                loginPage.InitializeScreen(e.Profile, false, false);
            }
            else
            {
                var carer = await dbService.SelectProfile(e.Profile.Id).GetCarerAsync(dbService.UserId);
                IEnumerable<string> quickTexts = new List<string>();
                if (carer.OrganizationUser)
                {
                    var texts = await dbService.GetCommunicationLogTexts();
                    quickTexts = texts.Select(x => x.Text);
                }
                DorveRex.Core.LocalModel.OrganizationConfigModel orgConfig = dbService.OrganizationUser ? await dbService.SelectProfile(e.Profile).GetOrganizationConfig() : new DorveRex.Core.LocalModel.OrganizationConfigModel() { HasDefaultTags = true };

                CommLogEditEntryVM entryModel = new CommLogEditEntryVM(e.Profile.Id, dbService.SelectProfile(e.Profile), Configuration.Current.DesktopView ? 22 : 0, carer, quickTexts, orgConfig, null);
                bool extPermission = dbService.PermissionRepository.HasModifyPermission(e.Profile.Id, ProfileAccessModules.ExternalJournal);
                bool permission = dbService.PermissionRepository.HasModifyPermission(e.Profile.Id, ProfileAccessModules.Journal);

                entryModel.Initialize(permission, extPermission);
                entryModel.SaveCompleted += (s, arg) => {
                    Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.PopToPage(modulesScreen, false));
                };
                bool cancelling = false;
                entryModel.CancelCommand = new Command(p => {
                    if (!cancelling)
                    {
                        cancelling = true;
                        Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => viewLoader.DissmisCurrentPage());
                    }
                }, p => !cancelling);

                var page = this.viewLoader.CreateCommLogEntryPage();
                viewLoader.BindModel(page, entryModel);
                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => this.viewLoader.NavigateTo(page));
            }
        }

        protected void ShowCarersScreen(object sender, EventArgs e)
        {
            ShowCarersScreen();
        }


        protected void VideoCallScreen(object sender, SingleProfileEventArgs e)
        {
            if (viewLoader.Navigating)
                return;

            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                VideoVC vc = new VideoVC(viewLoader, dbService);
                vc.InitializeScreen(false, dbService.UserId, model.Profile.VideoAccount, model.Profile.Name, null).ContinueWith(tt =>
                {
                    
                });
            });
        }

        public void PageAppearing(object sender, EventArgs args)
        {
            if(model != null)
                this.model.RefreshModel();
            
            dbService.DataHasChanged += OnDataHasChanged;
        }

        public void PageDisappearing(object sender, EventArgs args)
        {
            dbService.DataHasChanged -= OnDataHasChanged;
        }

        private void OnDataHasChanged(object sender, EventArgs arg)
        {
            if (model != null)
            {
                model.RefreshModel();
            }
        }
    }
}
