/*
 * Runs the launcher screen's startup checks before opening MainActivity. OnCreate starts telemetry
 * and calls CheckConnections, which tests the network, probes a public site and reads a
 * service-status file from MainActivity.Website. CheckConnections then either shows a maintenance
 * or connection-error dialog or moves on to CheckUpdates. CheckUpdates compares the installed
 * version with the server's and may offer UpdateApp, which downloads an APK, checks its signing
 * certificates against this app's and hands it to the system installer. The shared progress field
 * always holds the most recently created spinner, so OnDestroy can dismiss whichever one is
 * current.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Xamarin.Essentials;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using AlertDialog = Android.App.AlertDialog;

namespace lanraVel
{
    /// <summary>
    /// NoHistory keeps this activity off the back stack once another activity starts, and the
    /// portrait lock with ConfigurationChanges avoids recreating it while the async checks run.
    /// </summary>
    [Activity(Label = "lanraVel", MainLauncher = true, Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher_round",
              Theme = "@style/PAD.Splash",
              ScreenOrientation = ScreenOrientation.Portrait,
              ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenLayout,
              NoHistory = true)]

    public class SplashActivity : Activity
    {
        /// <summary>
        /// Absolute path of the public Downloads folder, used both to delete old update APKs and as
        /// the download target in UpdateApp.
        /// </summary>
        private string Path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath;
        /// <summary>
        /// Each step replaces this with a new spinner, so only the latest dialog can be dismissed
        /// through it.
        /// </summary>
        private ProgressDialog progress;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials must be initialised before Launcher.OpenAsync is used in
            // UpdateApp.
            Platform.Init(this, savedInstanceState);
            AppCenter.Start("APPCENTER_APP_SECRET_PLACEHOLDER", typeof(Analytics), typeof(Crashes));
            Analytics.SetEnabledAsync(true);
            Crashes.SetEnabledAsync(true);
            // Returning true for every report sends each crash report without asking the user.
            Crashes.ShouldProcessErrorReport = report => true;
            SetContentView(Resource.Layout.activity_splash);
            // Starts the chain of connection check, then service status, then update check, then
            // MainActivity.
            CheckConnections();
        }

        /// <summary>
        /// Forwards the system's permission results to the Permissions plugin so the awaited
        /// RequestPermissionAsync calls can complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
        [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current
            .OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        /// <summary>
        /// An empty override disables the back button, so the user cannot leave while the checks
        /// run.
        /// </summary>
        public override void OnBackPressed() { }

        protected override void OnResume()
        {
            base.OnResume();
        }
        protected override void OnDestroy()
        {
            // Dismissing here keeps a spinner from outliving the activity window.
            DismissDialog(progress);
            base.OnDestroy();
        }
        async Task CheckConnections()
        {
            progress = new ProgressDialog(this);
            progress.Indeterminate = true;
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetMessage("Controllo della connessione...");
            progress.SetCancelable(false);
            try
            {
                progress.Show();
                // Holds the spinner on screen for one second before any checks run.
                await PutTaskDelay(1000);
                ConnectivityManager connectivityManager = (ConnectivityManager)GetSystemService(ConnectivityService);
                NetworkInfo activeConnection = connectivityManager.ActiveNetworkInfo;
                // A null ActiveNetworkInfo means no network at all, which counts as offline.
                bool isOnline = (activeConnection != null) && activeConnection.IsConnected;

                if (isOnline == true)
                {
                    // A connected network may still lack internet access, so the public probe
                    // decides the final result.
                    isOnline = await CheckForInternetConnection();
                }
                // Starts as "0", but it is only read if the status request ran and returned
                // something non-empty.
                string response = "0";
                if (isOnline == true)
                {
                    string WEBlink = MainActivity.Website + "ServiceOnline.txt";
                    response = await GETRequest(WEBlink);
                    // GETRequest returns "" on any failure, so an unreachable status file is
                    // treated the same as being offline.
                    isOnline = response != "";
                }

                DismissDialog(progress);

                if (isOnline == true)
                {
                    // Any status body that contains the digit 0 shows the maintenance dialog;
                    // every other non-empty body continues to the update check.
                    if (response.Contains("0"))
                    {
                        var alert = new AlertDialog.Builder(this);
                        alert.SetCancelable(false);
                        alert.SetTitle("Servizio non disponibile");
                        alert.SetMessage("La piattaforma lanraVel è attualmente in manutenzione.\nRiprova più tardi...");
                        // The exit button finishes the activity and then kills the app's own
                        // process.
                        alert.SetPositiveButton("Esci", (senderAlert, args) =>
                        {
                            Finish();
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                        });
                        RunOnUiThread(() =>
                        {
                            alert.Show();
                        });
                    }
                    else
                    {
                        await CheckUpdates();
                    }
                }
                else
                {
                    var alert = new AlertDialog.Builder(this);
                    alert.SetCancelable(false);
                    alert.SetTitle("Errore di connessione");
                    alert.SetMessage("La connessione Internet non è stata rilevata!\nConnettiti e riprova...");
                    // The restart button launches a fresh SplashActivity, which runs the whole
                    // check sequence again.
                    alert.SetPositiveButton("Riavvia", (senderAlert, args) =>
                    {
                        StartActivity(new Intent(this, typeof(SplashActivity)));
                        OverridePendingTransition(Resource.Animation.animation_up, Resource.Animation.animation_bottom);
                    });
                    RunOnUiThread(() =>
                    {
                        alert.Show();
                    });
                }
            }
            catch (Exception)
            {
                // An exception anywhere in the checks skips the remaining steps and opens
                // MainActivity.
                StartMain();
            }

        }
        async Task CheckUpdates()
        {
            progress = new ProgressDialog(this);
            progress.Indeterminate = true;
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetMessage("Verifica di nuovi aggiornamenti...");
            progress.SetCancelable(false);
            try
            {
                // Storage permission is requested before the spinner appears, so the system prompt
                // is not covered by it.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }
                progress.Show();
                await PutTaskDelay(1000);

                // The status is checked again because the user may have refused the request.
                status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status == PermissionStatus.Granted)
                {
                    // Deletes APKs from earlier downloads; UpdateApp names its files with this
                    // same prefix.
                    string[] filesDownload = Directory.GetFiles(Path, "com.lanravel-*");
                    foreach (string downloaded in filesDownload)
                    {
                        File.Delete(downloaded);
                    }
                }

                string CurrentVersion = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName;
                // Removes commas, dots and spaces before comparing, so a VersionName of "1.2.3"
                // becomes "123".
                CurrentVersion = CurrentVersion.Replace(",", "").Replace(".", "").Replace(" ", "");
                string WEBlink = MainActivity.Website + "LatestVersion.txt";
                string Response = await GETRequest(WEBlink);
                // The server text gets the same normalisation; "1.2.4" becomes "124", which
                // differs from "123" and triggers the dialog.
                string NewVersion = Response.Replace(",", "").Replace(".", "").Replace(" ", "");
                string WEBlinkImportant = MainActivity.Website + "ImportantUpdate.txt";
                string ImportantUpdate = await GETRequest(WEBlinkImportant);

                string WEBlinkChangelog = MainActivity.Website + "LatestVersionChangelog.txt";
                string Changelog = await GETRequest(WEBlinkChangelog);
                // The trailing newline separates the changelog from the question in the dialog
                // message.
                if (Changelog != "")
                {
                    Changelog += "\n";
                }
                DismissDialog(progress);

                // The check is plain inequality, not ordering, so any difference prompts an
                // update. An empty or failed response never does.
                if (NewVersion != "" && CurrentVersion != NewVersion)
                {
                    //Show available update.
                    var alert = new AlertDialog.Builder(this);
                    alert.SetCancelable(false);
                    // A body containing 0 marks the update as optional. Any other body, including
                    // "" from a failed request, gives the mandatory title.
                    if (ImportantUpdate.Contains("0"))
                    {
                        alert.SetTitle("Nuovo aggiornamento disponibile!");
                    }
                    else
                    {
                        alert.SetTitle("Nuovo aggiornamento obbligatorio disponibile!");
                    }
                    alert.SetMessage("È disponibile una nuova versione di lanraVel (v. " + Response + ")\n" + Changelog + "\nSi desidera aggiornare?");
                    alert.SetPositiveButton("Aggiorna", async (senderAlert, args) =>
                    {
                        await UpdateApp(Response);
                    });
                    // Only optional updates get a "Non ora" button. Mandatory ones leave the user
                    // with the update choice alone.
                    if (ImportantUpdate.Contains("0"))
                    {
                        alert.SetNegativeButton("Non ora", async (senderAlert, args) =>
                        {
                            await StartMain();
                        });
                    }
                    alert.Show();
                }
                else
                {
                    await StartMain();
                }
            }
            catch (Exception)
            {
                StartMain();
            }
        }

        /// <summary>
        /// Starts MainActivity with an animation. Because of NoHistory, this splash activity is
        /// dropped once it is left.
        /// </summary>
        private async Task StartMain()
        {
            StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
            OverridePendingTransition(Resource.Animation.animation_down, Resource.Animation.animation_bottom);
        }

        private async Task UpdateApp(string Version)
        {
            await PutTaskDelay(250);
            // For Version "1.2.4" this gives "com.lanravel-v1.2.4.apk", which the cleanup pattern
            // in CheckUpdates matches on the next run.
            string FileName = "com.lanravel-v" + Version + ".apk";

            progress = new ProgressDialog(this);
            progress.Indeterminate = true;
            progress.SetProgressStyle(ProgressDialogStyle.Spinner);
            progress.SetMessage("Download in corso...");
            progress.SetCancelable(false);
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                }
                progress.Show();

                // The version text comes from the server, so a name with path or other invalid
                // characters throws and falls back to MainActivity.
                if (FileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                {
                    throw new InvalidDataException();
                }
                string apkFile = System.IO.Path.Combine(Path, FileName);

                var url = new System.Uri(MainActivity.Website + "APK/" + FileName);
                // If permission is granted, the APK goes to Downloads and then to the installer.
                // Otherwise the download URL is handed to an external app.
                status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (status == PermissionStatus.Granted)
                {
                    WebClient client = new WebClient();
                    // The file is written by this completion handler, not by the awaited call. On
                    // a download error nothing is written.
                    client.DownloadDataCompleted += (s, e) =>
                    {
                        if (e.Error != null)
                        {
                            return;
                        }
                        File.WriteAllBytes(apkFile, e.Result);
                    };
                    await client.DownloadDataTaskAsync(url);
                    await PutTaskDelay(500);
                    // The check runs after a 500 ms pause. On a mismatch the file is deleted and
                    // the exception leads to MainActivity.
                    if (!HasMatchingSignature(apkFile))
                    {
                        File.Delete(apkFile);
                        throw new InvalidDataException();
                    }
                    DismissDialog(progress);
                    Intent intent = new Intent(Intent.ActionView);
                    // FileProvider needs an authority matching a provider declared for PackageName
                    // + ".fileprovider"; GrantReadUriPermission lets the installer read the
                    // content URI.
                    intent.SetDataAndType(Android.Support.V4.Content.FileProvider.GetUriForFile(this, PackageName + ".fileprovider", new Java.IO.File(apkFile)), "application/vnd.android.package-archive");
                    intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
                    StartActivity(intent);
                }
                else
                {
                    await Launcher.OpenAsync(url);
                }

            }
            catch (Exception)
            {
                StartMain();
            }
        }

        /// <summary>
        /// Returns true only when the archive is readable, has this app's package name, and carries
        /// the same number of signatures as the installed app, each installed one appearing among
        /// them.
        /// </summary>
        private bool HasMatchingSignature(string apkPath)
        {
            var installed = PackageManager.GetPackageInfo(PackageName, PackageInfoFlags.Signatures);
            var archive = PackageManager.GetPackageArchiveInfo(apkPath, PackageInfoFlags.Signatures);
            // A null or empty signature set, or a count mismatch, rejects the archive before any
            // comparison.
            if (archive == null || archive.PackageName != PackageName ||
                archive.Signatures == null || installed.Signatures == null ||
                archive.Signatures.Count == 0 || archive.Signatures.Count != installed.Signatures.Count)
            {
                return false;
            }
            foreach (var signature in installed.Signatures)
            {
                bool found = false;
                foreach (var candidate in archive.Signatures)
                {
                    // Signatures are compared by their hex character strings; installed {A}
                    // against archive {A} passes, while archive {B} fails.
                    if (candidate.ToCharsString() == signature.ToCharsString())
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the trimmed response body, or "" on any exception, so callers use "" as their
        /// failure signal.
        /// </summary>
        public async Task<string> GETRequest(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";

                // The body is empty, so ContentLength is set to zero on this GET.
                byte[] sentData = Encoding.UTF8.GetBytes("");
                request.ContentLength = sentData.Length;
                request.UserAgent = "lanraVel User-Agent";
                request.KeepAlive = false;

                var response = (HttpWebResponse)await request.GetResponseAsync();

                StreamReader reader = new StreamReader(response.GetResponseStream());
                var result = await reader.ReadToEndAsync();

                return result.Trim();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns true if a read stream to the fixed URL opens. The stream is disposed at once,
        /// and any exception gives false.
        /// </summary>
        public async Task<bool> CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                using (await client.OpenReadTaskAsync("http://www.google.com"))
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Callers use this to keep each spinner visible for a fixed time before work proceeds.
        /// </summary>
        public async Task PutTaskDelay(int delay)
        {
            await Task.Delay(delay);
        }

        /// <summary>
        /// Skips null or already hidden dialogs, so repeated calls, such as the one from OnDestroy,
        /// do nothing.
        /// </summary>
        public void DismissDialog(Dialog d)
        {
            if (d != null && d.IsShowing)
            {
                d.Dismiss();
            }
        }
    }
}
