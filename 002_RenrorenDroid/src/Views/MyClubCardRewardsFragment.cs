/*
 * Builds the club card rewards home screen, showing the rewards content, a club card button, or
 * neither, depending on the user's card state. A custom circle view draws two arcs for quarterly
 * spend, one against a R250 cashback threshold and one against a R1000 double points threshold;
 * OnCreateView computes their target angles and reached flags into fields. OnResume replays the
 * arc fill from zero. One second after start or resume, the GIF step marks the reached thresholds
 * and resets their relTime values, which return to 1 two seconds later. A promotional banner is
 * loaded from a local cache or downloaded once the view model's loaded flag turns true.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Helpers;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Views;

namespace Renroren.Droid.Views
{
    [MvxFragmentPresentation(typeof(GlobalNavigationViewModel), Resource.Id.content_frame,
        addToBackStack: false, popBackStackImmediateFlag: MvxPopBackStack.Inclusive)]
    [Register("renroren.droid.views.MyClubCardRewardsFragment")]
    public class MyClubCardRewardsFragment : BaseFragment<MyClubCardRewardsViewModel>
    {
        private SimpleDividerItemDecoration _itemDecoration;
        private Circle circle;
        private View view;
        private ImageButton promtotionsImage;
        private ImageButton homepageClubcardImage;
        private ScrollView mainContent;
        private bool _isPromotionalBannerImageLoaded;

        /// <summary>
        /// This property is bound one-way from the view model. The setter acts only when the value
        /// changes, so a repeated true does not start another download; a change to true with a
        /// non-blank banner URL starts the banner load.
        /// </summary>
        public bool IsPromotionalBannerImageLoaded
        {
            get { return _isPromotionalBannerImageLoaded; }
            set
            {
                if (_isPromotionalBannerImageLoaded != value)
                {
                    _isPromotionalBannerImageLoaded = value;
                    // PromotionalBannerResponse is dereferenced here without a check, so it must
                    // be set before the flag turns true.
                    if (_isPromotionalBannerImageLoaded && !string.IsNullOrWhiteSpace(ViewModel.PromotionalBannerResponse.BannerImageUrl))
                    {
                        DownloadPromotionalBannerImageInBackgroundAsync(ViewModel.PromotionalBannerResponse.BannerImageUrl);
                    }
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Everything up to the click handlers is inside one try block. Any exception is logged
            // with the fragment name as its tag, creation carries on, and the remaining steps of
            // the block are left undone.
            try
            {
                base.OnCreateView(inflater, container, savedInstanceState);

                view = this.BindingInflate(Resource.Layout.fragment_myclubcardrewards, null);

                MvxRecyclerView recyclerView = view.FindViewById <MvxRecyclerView>(Resource.Id.myClubCardReward_view);
                _itemDecoration = new SimpleDividerItemDecoration(Activity.ApplicationContext);
                recyclerView.AddItemDecoration(_itemDecoration);
                promtotionsImage = view.FindViewById<ImageButton>(Resource.Id.myClubCarRewardsPromotionsImage);
                homepageClubcardImage = view.FindViewById<ImageButton>(Resource.Id.homeLogoClubcard);
                mainContent = view.FindViewById<ScrollView>(Resource.Id.mainContent);
                handlerTop = new Handler();
                hand = new Handler();
                // The raw clubcard_animation resource is decoded into a Movie, which is handed to
                // the circle view below.
                System.IO.Stream movieStream = Context.Resources.OpenRawResource(Resource.Raw.clubcard_animation);
                movie = Movie.DecodeStream(movieStream);

                BindableHud = new BindableHud(Activity);

                var set = this.CreateBindingSet<MyClubCardRewardsFragment, MyClubCardRewardsViewModel>();
                set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
                set.Bind(BindableHud).For(b => b.Message).To(vm => vm.BusyMessage);
                // Applying the set pushes the view model's current flag into
                // IsPromotionalBannerImageLoaded, so the setter may already start the banner
                // download at this point.
                set.Bind(this).For(b => b.IsPromotionalBannerImageLoaded).To(vm => vm.IsPromotionalBannerImageLoaded).Mode(MvvmCross.Binding.MvxBindingMode.OneWay);               
                set.Apply();

                // The club card button shown in the second case runs ViewClubCardCommand when
                // tapped; users in neither case see neither view.
                if (ViewModel.HasClubCard) //user has a card
                {
                    mainContent.Visibility = ViewStates.Visible;
                    homepageClubcardImage.Visibility = ViewStates.Gone;
                }
                else if (!string.IsNullOrWhiteSpace(ViewModel.CustomerDetailResponse))//user is logged in but does not have a card
                {
                    mainContent.Visibility = ViewStates.Gone;
                    homepageClubcardImage.Visibility = ViewStates.Visible;
                }
                else
                {
                    mainContent.Visibility = ViewStates.Gone;
                    homepageClubcardImage.Visibility = ViewStates.Gone;
                }

                // The banner is requested again when both this fragment's flag and the view
                // model's flag are true after the bindings have been applied.
                if (IsPromotionalBannerImageLoaded && ViewModel.IsPromotionalBannerImageLoaded && !string.IsNullOrWhiteSpace(ViewModel.PromotionalBannerResponse.BannerImageUrl))
                {
                    DownloadPromotionalBannerImageInBackgroundAsync(ViewModel.PromotionalBannerResponse.BannerImageUrl);
                }


                var helpBtn1 = Activity.FindViewById<RelativeLayout>(Resource.Id.toolbarButton1);
                helpBtn1.Visibility = ViewStates.Visible;

                var displaymetrics = new Android.Util.DisplayMetrics();
                Android.Views.IWindowManager windowManager = Context.GetSystemService(Context.WindowService)
                    .JavaCast<Android.Views.IWindowManager>();

                Display display = windowManager.DefaultDisplay;
                display.GetMetrics(displaymetrics);
                // The circle receives the scaled density, which includes the user's font scale.
                float dpheight = displaymetrics.ScaledDensity;

                string finalPeriod = ViewModel.PointsActivityPeriod;
                int totalpointsEarned = ViewModel.PointsActivityTotal;

                circle = (Circle)view.FindViewById(Resource.Id.circleView);
                circle.setMovie(movie);
                circle.setDensity(dpheight);
                circle.setcashbackAvailable(true);
                circle.setdoublePointsAvailable(true);
                // The top arc tracks the R250 cashback threshold. Below the threshold, the text
                // shows the remaining rand amount and the angle is spend scaled to 180 degrees:
                // spend of 100 gives "R150" and (int)(100*180)/250 = 72. At or above R250, the arc
                // fills to 180 and cashback is marked as reached.
                if (ViewModel.AmountSpentInAQuarter >= 250)
                {
                    circle.setmainToptext("R250");
                    newTopAngle = 180;
                    cashback = true;
                }
                else
                {
                    var resultCashback = (int)(250 - ViewModel.AmountSpentInAQuarter);
                    circle.setmainToptext("R" + resultCashback);
                    newTopAngle = (int)(ViewModel.AmountSpentInAQuarter * 180) / 250;
                    cashback = false;
                }
                // The bottom arc works the same way against R1000 for double points: spend of 100
                // gives "R900" and 18000/1000 = 18 degrees, while reaching R1000 fills it to 180.
                if (ViewModel.AmountSpentInAQuarter >= 1000)
                {
                    circle.setmainBottomText("R1000");
                    newBottomAngle = 180;
                    doublepoints = true;
                }
                else
                {
                    var doublePointsLeft = 1000 - ViewModel.AmountSpentInAQuarter;
                    int doublePointsLeftRounded = (int)doublePointsLeft;
                    circle.setdoublePointsAvailable(true);
                    var loyaltypointsLeft = doublePointsLeft / 5;

                    circle.setmainBottomText("R" + doublePointsLeftRounded);
                    newBottomAngle = (int)(ViewModel.AmountSpentInAQuarter * 180) / 1000;
                    doublepoints = false;
                }

                if (ViewModel.IsPointsActivityDataVisible)
                {
                    circle.setdate(finalPeriod);
                }
                else
                {
                    circle.setdate("");
                }
                circle.setpointsEarned(totalpointsEarned.ToString());
            }
            catch (Exception e)
            {
                Log.Error("MyClubCardRewardsFragment", e.ToString());
            }


            view.FindViewById<ImageButton>(Resource.Id.homeLogoClubcard).Click += (e, o) =>
            {
                ViewModel.ViewClubCardCommand.Execute();
            };

            view.FindViewById<ImageButton>(Resource.Id.myClubCarRewardsPromotionsImage).Click += (e, o) =>
            {
                // Tapping the banner before the view model has a banner response does nothing.
                if (null != ViewModel.PromotionalBannerResponse)
                {
                    ViewModel.OpenPromotionalBannerCommand.Execute();
                }
            };

            return view;
        }

        /// <summary>
        /// ClubCardPartnersFragment also uses this client. It loads the requested URL in the same
        /// WebView and returns false, so link navigation stays inside the WebView instead of
        /// passing to another app.
        /// </summary>
        public class HelloWebViewClient : WebViewClient
        {
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                view.LoadUrl(request.Url.ToString());
                return false;
            }
        }

        /// <summary>
        /// The banner bytes are first looked up in the local object database under a fixed key, and
        /// a hit is decoded straight into the promotions button. On a miss, the image is downloaded
        /// over TLS 1.2, stored under the same key with a cache time of 1 hour, then decoded and
        /// shown. Failures are written to the console and leave the button's image unchanged.
        /// Because the method is async void, callers cannot await it or observe its errors.
        /// </summary>
        private async void DownloadPromotionalBannerImageInBackgroundAsync(string imageUrl)
        {
            var cachedTimeInHours = 1;

            var data = await ImageDownloadHelper.GetObjectFromDatabase("My ClubCard Promotion Banner");

            // download from database
            if (data != null)
            {
                var bitmapMainImage = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                promtotionsImage.SetImageBitmap(bitmapMainImage);
            }
            else
            {
                // download from webserver
                WebClient mainImageClient = new WebClient();
                byte[] mainImageData = null;
                try
                {
                    // ServicePointManager settings are process-wide, so later requests made
                    // through it also use TLS 1.2.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    mainImageData = await mainImageClient.DownloadDataTaskAsync(imageUrl);
                    ImageDownloadHelper.InsertObjectIntoDatabase("My ClubCard Promotion Banner", mainImageData, cachedTimeInHours);
                    var bitmapMainImage = BitmapFactory.DecodeByteArray(mainImageData, 0, mainImageData.Length);
                    this.promtotionsImage.SetImageBitmap(bitmapMainImage);
                }
                catch (TaskCanceledException e)
                {
                    Console.WriteLine("Task Canceled!");
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
        }

        /// <summary>
        /// The one-second delay matches the arc animation's 1000 ms duration; OnResume schedules
        /// the same GIF step again.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            Activity.RunOnUiThread(async () =>
            {
                await Task.Delay(1000).ContinueWith(t => StartGifAnimation());

            });
        }

        public override void OnResume()
        {
            base.OnResume();
            // The arcs are reset and refilled every time the fragment resumes, using the angles
            // computed in OnCreateView, so those angles must be set before the first resume.
            Animations();
            Activity.RunOnUiThread(async () =>
            {
                await Task.Delay(1000).ContinueWith(t => StartGifAnimation());

            });
        }

        /// <summary>
        /// These hold the arc target angles in degrees, 0 to 180 for non-negative spend, and
        /// whether each threshold was reached; all are set in OnCreateView.
        /// </summary>
        int newTopAngle, newBottomAngle;
        bool cashback = false;
        bool doublepoints = false;
        Movie movie;
        Handler handlerTop;
        Handler hand;

        /// <summary>
        /// Both arcs start at 0 and are animated to newTopAngle and newBottomAngle over one second;
        /// circle must already have been found in OnCreateView.
        /// </summary>
        public void Animations()
        {

            circle.setAngle(0);
            circle.setAngleBottom(0);
            circle.setcashbackAvailable(true);
            circle.setdoublePointsAvailable(true);

            CircleAngleAnimation anim = new CircleAngleAnimation(circle, (int)newTopAngle, (int)newBottomAngle);
            anim.Duration = 1000;
            circle.StartAnimation(anim);
        }

        /// <summary>
        /// For each reached threshold, the circle's availability flag is turned off and its relTime
        /// is set to 0; with neither reached, only the scheduled stop happens. StopGifAnimation
        /// runs two seconds later in every case.
        /// </summary>
        private void StartGifAnimation()
        {
            if (cashback && doublepoints)
            {
                circle.setcashbackAvailable(false);
                circle.setdoublePointsAvailable(false);
                circle.setrelTimeTop(0);
                circle.setrelTimeBottom(0);
            }
            else if (cashback)
            {
                circle.setcashbackAvailable(false);
                circle.setrelTimeTop(0);
            }
            else if (doublepoints)
            {
                circle.setdoublePointsAvailable(false);
                circle.setrelTimeBottom(0);
            }

            Task.Delay(2000).ContinueWith(t => StopGifAnimation());
        }

        /// <summary>
        /// Both relTime values are set to 1, including one for an arc that StartGifAnimation did
        /// not change.
        /// </summary>
        private void StopGifAnimation()
        {
            circle.setrelTimeTop(1);
            circle.setrelTimeBottom(1);

        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
