using Android.OS;
using ElteVex;
using Sitana.Framework.Ui.Core;
using Welralin.CommonUi;
using Welralin.CommonUi.Logic;
using Welralin.FenveTec.Logic;

namespace Welralin
{
    /// <summary>
    /// The Norsavan launcher activity. The behaviour comes first, since it registers the
    /// authorization settings that the service provider reads; the views are loaded last, from the
    /// content shipped with the app.
    /// </summary>
    public class MainActivity : NomActivityBase
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            NorsavanBehavior behavior = new NorsavanBehavior(false);
            Services.Register(behavior);
            NorsavanServiceProvider.Create(TargetPlatform.Android);
            Services.Register(new BosLoginDataManager(), true);
            MainController.ApplicationName = "Norsavan";

            // Started from a tapped notification, the activity's intent carries the push's data.
            PrepareAction(Intent);

            new AppMain();
            behavior.InitApplication("Content");
            PushServiceListener.Init(this);
        }
    }
}
