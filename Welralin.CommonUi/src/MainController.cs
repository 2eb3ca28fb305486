/*
 * Provides the application's single main UI controller. The constructor enforces one instance
 * through the static Current, registers it for extended keyboard handling and loads the themed
 * background. Static PrepareResources and PrepareUi set up fonts, touch thresholds, drawing state
 * and global hooks, including a blocking prompt for unverified server certificates. An instance
 * keeps the registered screen controllers, a nesting counter that drives HideMainScreen, and a
 * flag that stops Back from exiting right after the app is deactivated. BeginLoading builds a
 * definition file in the background and swaps it for the "Loading" view, and GetStateZip copies
 * isolated-storage folders into a zip stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ElteVex;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.IO;
using Sitana.Framework.Misc;
using Sitana.Framework.Settings;
using Sitana.Framework.Content;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.HtmlRendererImpl;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Views;

namespace Welralin.CommonUi
{
    public abstract class MainController : UiController, IBackable
    {
        /// <summary>
        /// The nesting depth of EnterExclusiveMode calls, guarded by _hideMainScreenLock. The main
        /// screen is hidden while it is above zero.
        /// </summary>
        private int _hideMainScreenCount;
        private Object _hideMainScreenLock = new Object();

        public abstract string DefaultBigPanel { get; }

        public abstract string DefaultSmallPanel { get; }

        /// <summary>
        /// Singleton.
        /// </summary>
        public static MainController Current { get; private set; }

        /// <summary>
        /// Specifies if main screen should be hidden.
        /// </summary>
        public readonly SharedValue<bool> HideMainScreen = new SharedValue<bool>(false);

        /// <summary>
        /// Specifies if overlay panel should be visible.
        /// </summary>
        public readonly SharedValue<bool> ShowOverlay = new SharedValue<bool>(true);

        /// <summary>
        /// Set when the app is deactivated and cleared 0.2 s later or by the next GoBack. While it
        /// is set, GoBack does not exit the app.
        /// </summary>
        private bool _skipBackButton;
        public event EmptyArgsVoidDelegate ClearData;

        /// <summary>
        /// Gets or sets presenter for panel content that should be cut out.
        /// </summary>
        public PanelContent CutPanelContent { get; set; }

        /// <summary>
        /// Kept in registration order, which is the order CloseFullScreen tries the screens.
        /// </summary>
        protected readonly List<ScreenController> _screens = new List<ScreenController>();

        public SharedValue<bool> IsOpenedLoginScreen = new SharedValue<bool>();
        public SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();

        public SharedValue<Texture2D> Background = new SharedValue<Texture2D>();
        protected MainController()
        {
            // Current is assigned only here, so constructing a second controller always throws.
            if (Current != null)
                throw new Exception("Only one MainController is allowed.");

            Current = this;
            Singleton<ExtendedKeyboardManager>.Instance.Add(this);

            ReloadBackground();
        }

        public void ReloadBackground()
        {
            // The theme string is appended to the asset name. For example, a Theme of "Dark" loads
            // "[BRAND]/[VERSION]/Ui/BackgroundDark".
            string suff = Services.Get<AppBehavior>().Theme;
            Background.Value = ContentLoader.Current.Load<Texture2D>("[BRAND]/[VERSION]/Ui/Background" + suff);
        }

        public static string ApplicationName = "";

        protected static void PrepareResources()
        {
            // Zero show and hide times make views appear and disappear without a transition.
            UiView.DefaultShowTime = 0;
            UiView.DefaultHideTime = 0;

            // A font pack that fails to load is ignored, and the named Sitana fonts below are
            // still registered.
            try
            {
                Font.LoadFontsPack("Fonts/Common");
                Font.LoadFontsPack("Fonts/Other");
            }
            catch (Exception)
            {
            }

            Singleton<FontManager>.Instance.AddSitanaFont("Thin", "Fonts/Thin", 20, 26, 40, 53, 66);
            Singleton<FontManager>.Instance.AddSitanaFont("Light", "Fonts/Light", 20, 26, 40, 53, 66);
            Singleton<FontManager>.Instance.AddSitanaFont("Roman", "Fonts/Roman", 20, 26, 40, 53, 66);
            Singleton<FontManager>.Instance.AddSitanaFont("RomanBold", "Fonts/RomanBold", 20, 26, 40, 53, 66);
            Singleton<FontManager>.Instance.AddSitanaFont("Mono", "Fonts/Mono", 20, 26, 40, 53, 66);

            // italic and bold are simulated by default, font file don't exist

            HtmlViewFont.BoldSuffix = "";
            HtmlViewFont.ItalicSuffix = "";

            HtmlViewFont.DefaultFont = "Roman";
            HtmlViewFont.DefaultLineHeight = 0.7;

            // This raises the priority of whichever thread calls this method.
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
        }

        protected static void PrepareUi(AppMain main)
        {
            AdvancedDrawBatch.OnePixelWhiteTexture = ContentLoader.Current.Load<Texture2D>("Ui/OnePixelWhite");

            Singleton<RemoteImageCache>.Instance.NoImage = ContentLoader.Current.Load<Texture2D>("Ui/ImageNotAvaliable");


            ScrollingService.MaxScrollExceed = new Length(50, 0);

            main.InactiveSleepTime = TimeSpan.FromSeconds(1.0);

            Services.Get<AppBehavior>().LoadResources();

            Singleton<TouchPad>.Instance.HoldStartTimeInMs = 300;
            Singleton<TouchPad>.Instance.HoldTimeInMs = 450;
            // Drag and double-tap thresholds scale with UiUnit.Unit. For example, a Unit of 2
            // gives MinDragSize 20 and DoubleTapSize 96.
            Singleton<TouchPad>.Instance.MinDragSize = (int)(10 * UiUnit.Unit);
            Singleton<TouchPad>.Instance.DoubleTapSize = (int)(48 * UiUnit.Unit);

            main.DrawBatch.SamplerState = SamplerState.LinearClamp;

            UiLabel.DefaultTextColor = Singleton<ColorsManager>.Instance[":Foreground"];

            Services.Get<NomServiceProvider>().InitActivationHandlers();
            // The lock setting is applied once now and again each time ContinuousHighlight
            // changes.
            Platform.DisableLock(SingletonSettings<CommonSettings>.Instance.ContinuousHighlight);

            SingletonSettings<CommonSettings>.Instance.ContinuousHighlightChanged += delegate
            {
                Platform.DisableLock(SingletonSettings<CommonSettings>.Instance.ContinuousHighlight);
            };

            main.AppDeactivated += delegate
            {
                if (Current != null)
                {
                    Current._skipBackButton = true;
                    // For 0.2 s after deactivation, a Back press is swallowed instead of closing
                    // the app.
                    Singleton<DelayedActionInvoker>.Instance.AddAction(0.2f, delegate(float v){ Current._skipBackButton = false; });
                }
            };

            // The shown tab is saved when the app is left, with what changed in it unsaved (the
            // table's sort, its expanded rows).
            main.AppDeactivated += Singleton<PanelsContentManager>.Instance.SerializeSelectedPanel;

            // Every certificate that fails verification on a SocketConnector connection is sent to
            // the prompt below.
            SocketConnector.OnCertificateNotVerified = OnCertificateNotVerified;
        }
        
        /// <summary>
        /// Blocks the calling thread on WaitOne until one of the two buttons runs its delegate, so
        /// those delegates must run on another thread. It returns true only for Connect; Cancel
        /// leaves shouldContinue false.
        /// </summary>
        private static bool OnCertificateNotVerified(X509Certificate2 cert, SslPolicyErrors errors)
        {
            // Takes the first comma-separated part starting with "CN="; a subject or issuer
            // without one gives an empty name.
            string commonName = (Array.Find(cert.Subject.Split(','), str => str.Trim().StartsWith("CN=")) ?? "").Trim().Replace("CN=", "");
            // For example, "CN=Root CA, O=Example" gives "Root CA".
            string issuerCommonName = (Array.Find(cert.Issuer.Split(','), str => str.Trim().StartsWith("CN=")) ?? "").Trim().Replace("CN=", "");

            DateTime validFrom = cert.NotBefore;
            DateTime validTo = cert.NotAfter;

            // Month and day are padded to two digits. For example, March 5 becomes "03" and "05".
            string message = string.Format(AppDictionary.Instance[":CertInfo"], commonName, issuerCommonName, validFrom.Year, validFrom.Month.ToString("d2"), validFrom.Day.ToString("d2"), validTo.Year, validTo.Month.ToString("d2"), validTo.Day.ToString("d2"));

            bool shouldContinue = false;
            var waitHandle = new AutoResetEvent(false);

            MessageBox.CustomTwoButtons(message, 
                AppDictionary.Instance[":IncorrectCertTitle"], 
                delegate { waitHandle.Set(); }, 
                delegate 
                {
                    shouldContinue = true; 
                    waitHandle.Set(); 
                }, 
                AppDictionary.Instance[":Cancel"],
                AppDictionary.Instance[":Connect"], 
                false);

            waitHandle.WaitOne();

            return shouldContinue;
        }
        /// <summary>
        /// Registers screen controller.
        /// </summary>
        /// <param name="controller">Controller to register.</param>
        public virtual void RegisterScreen(ScreenController controller)
        {
            // Duplicates are not checked. UnregisterScreen removes only the first matching entry.
            _screens.Add(controller);
        }

        /// <summary>
        /// Unregisters screen controller.
        /// </summary>
        /// <param name="controller">Controller to unregister.</param>
        public void UnregisterScreen(ScreenController controller)
        {
            _screens.Remove(controller);
        }

        /// <summary>
        /// An empty hook that subclasses can override.
        /// </summary>
        public virtual void SelectScreenWithPanel(TabbedPanelController panelController)
        {

        }

        /// <summary>
        /// Returns true on both paths, whether or not the app was closed.
        /// </summary>
        public bool GoBack()
        {
            if (_skipBackButton == false)
            {
                ExitApplication();
            }

            // app may resume or shut down soon, reset flag to ensure it won't be stuck
            _skipBackButton = false;

            return true;
        }

        public void ExitApplication()
        {
            AppMain.Current.CloseApp();
        }
        bool IBackable.OnBack()
        {
            return GoBack();
        }

        /// <summary>
        /// Calls nest. For example, after two enters and one leave the count is 1 and the screen
        /// stays hidden. A leave without a matching enter drops the count below zero, so the next
        /// enter leaves the screen visible.
        /// </summary>
        public void EnterExclusiveMode()
        {
            lock(_hideMainScreenLock)
            {
                _hideMainScreenCount++;

                HideMainScreen.Value = _hideMainScreenCount > 0;
            }
        }

        public void LeaveExclusiveMode()
        {
            lock(_hideMainScreenLock)
            {
                _hideMainScreenCount--;

                HideMainScreen.Value = _hideMainScreenCount > 0;
            }
        }
        public void OnAppStart()
        {
            Services.Get<AppBehavior>().OnAppStart();
        }

        public void ShowMainMenu(MainMenuInitState InitState)
        {
            // Wraps the state in an InvokeParam named "InitState" for the view.
            ShowMainMenu(new InvokeParam("InitState", InitState));
        }

        public void ShowMainMenu(params InvokeParam[] parameters)
        {
            Disposition.ShowScreen("[BRAND]/Views/MainMenu", false, UiDispositionAndContent.Side.Left, parameters);
        }

        public void OnShowMainMenu()
        {
            ShowMainMenu(MainMenuInitState.None);
        }


        public virtual void RecomputeUnit()
        {
        }

        public void BeginLoading(string path)
        {
            // PanelsContentManager.Init and the file load run on the thread pool, and the view is
            // built on the UI task. If the load throws, the catch swallows the exception and the
            // "Loading" view stays in place.
            Task.Run(() =>
            {
                try
                {
                    Singleton<PanelsContentManager>.Instance.Init();
                    DefinitionFile file = DefinitionFile.Load(path);

                    UiTask.BeginInvoke(() =>
                    {
                        IDefinitionClass main = file.CreateInstance(this, null);

                        (View as UiContainer).Remove(Find("Loading"));

                        // The "Loading" view is removed in every case, but the created instance is
                        // added only if it is a UiView.
                        if (main is UiView)
                        {
                            (View as UiContainer).Add(main as UiView);
                            AppMain.Redraw(true);
                        }
                    });
                }
                catch(System.Exception)
                {

                }
            });
        }

        public void ClearAllData()
        {
            // Does nothing when no handler is subscribed.
            if (ClearData != null)
            {
                ClearData();
            }
        }

        public void CloseFullScreen()
        {
            // Stops at the first screen whose CloseFullscreenChart returns true, so at most one
            // screen closes a chart per call.
            for (int i = 0; i < _screens.Count; i++)
            {
                if (_screens[i].CloseFullscreenChart())
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Folders that do not exist are skipped. Each file is written into the zip under its
        /// "folder/file" path. Both managers are disposed in finally, even when a copy throws.
        /// </summary>
        public virtual void GetStateZip(Stream stream, params string[] folders)
        {
            IsolatedStorageManager sm = null;
            ZipWriteStorageManager zsm = null;

            try
            {
                sm = new IsolatedStorageManager();
                zsm = new ZipWriteStorageManager(stream, CompressionLevel.Optimal);

                foreach (string folder in folders)
                {
                    if (sm.DirectoryExists(folder))
                    {
                        string mask = Path.Combine(folder, "*.*");
                        var files = sm.GetFileNames(mask);

                        foreach (string file in files)
                        {
                            string fullpath = Path.Combine(folder, file);

                            using (Stream source = sm.OpenFile(fullpath, OpenFileMode.Read))
                            using (Stream dest = zsm.OpenFile(fullpath, OpenFileMode.CreateOrOpen))
                            {
                                source.CopyTo(dest);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (sm != null)
                {
                    sm.Dispose();
                }

                if (zsm != null)
                {
                    zsm.Dispose();
                }
            }


        }

        /// <summary>
        /// Shows or hides the wait indicator through WaitForResponseVisible.
        /// </summary>
        public void ShowWait(bool Show)
        {
            WaitForResponseVisible.Value = Show;
        }
    }
}
