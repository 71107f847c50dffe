// Stand-in for Android.App.Activity, its [Activity] attribute and Instrumentation (the calls Android makes
// to run an activity's lifecycle). The phone (stubs/Phone) plays Android and calls Instrumentation.
using System;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public class Activity
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        internal void PerformCreate(Bundle icicle) => OnCreate(icicle);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void Finish()
        {
            IsFinishing = true;
        }
    }

    public class Instrumentation
    {
        public virtual void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
        public virtual void CallActivityOnStart(Activity activity) => activity.PerformStart();
        public virtual void CallActivityOnResume(Activity activity) => activity.PerformResume();
        public virtual void CallActivityOnPause(Activity activity) => activity.PerformPause();
        public virtual void CallActivityOnStop(Activity activity) => activity.PerformStop();
        public virtual void CallActivityOnDestroy(Activity activity) => activity.PerformDestroy();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }
}
