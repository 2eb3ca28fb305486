using Android.OS;
using ElteVex;
using Sitana.Framework.Ui.Core;
using Welralin.CommonUi;
using Welralin.ZalviZa.Logic;

namespace Welralin
{
    /// <summary>
    /// The Tornera launcher activity. The behaviour comes first, since it registers the
    /// authorization settings that the service provider reads; the views are loaded last, from the
    /// content shipped with the app.
    /// </summary>
    public class MainActivity : NomActivityBase
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            TorneraBehavior behavior = new TorneraBehavior(false);
            Services.Register(behavior);
            TorneraServiceProvider.Create(TargetPlatform.Android);
            Services.Register(new TorneraLoginDataManager(), true);
            MainController.ApplicationName = "Tornera";

            // Started from a tapped notification, the activity's intent carries the push's data.
            PrepareAction(Intent);

            new AppMain();
            behavior.InitApplication("Content");
            PushServiceListener.Init(this);
        }
    }
}
