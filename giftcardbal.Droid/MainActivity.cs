/*
 * Starts the Android side of the app: it records the running activity in Instance, initialises
 * Xamarin.Forms, installs the Android helper as App.MobileApp and then loads the shared App.
 */
using Android.OS;
using giftcardbal.Droid.Render;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace giftcardbal.Droid
{
    /// <summary>
    /// The launcher activity: starts Xamarin.Forms and loads the shared app.
    /// </summary>
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;
            Forms.Init(this, savedInstanceState);
            // This is set before new App() below, so the shared app finds the helper while it is
            // being built.
            App.MobileApp = new CommonFunctionDriod();
            LoadApplication(new App());
        }
    }
}
