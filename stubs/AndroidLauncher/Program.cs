// Stand-in for the Android system starting the app: launches the app's launcher activity on the
// stand-in device (root folder: ANDROID_STANDIN_ROOT) and runs its main thread until the app is idle.
// Dialogs take their answers from standard input; when the input ends they are cancelled.
using Android.App;

StandInDevice.Launch(typeof(ToolWear.Droid.MainActivity).Assembly);
StandInDevice.WaitForIdle();
