/*
 * Runs the first step of script submission as a fragment bound to SubmitScriptStep1ViewModel. A
 * camera control opens a chooser whose buttons run the view model's gallery or camera commands.
 * ImageFromCamera and ImageFromGallery check and, if needed, request runtime permissions through
 * the permissions plugin; they then either run the matching command or show an alert that links to
 * the app's system settings. OnActivityResult takes a returned image URI and resolves it to file
 * paths through content-resolver queries. It stores one path as FileName and decodes the file into
 * JPEG bytes for Image. The static helpers classify URIs by provider authority and read the _data
 * column from a query.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// Placed in the step1 container of the view that hosts SubmitScriptViewModel, and added to the
    /// back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(SubmitScriptViewModel), Resource.Id.step1, true, popBackStackImmediateFlag: MvxPopBackStack.Inclusive)]
    [Android.Runtime.Register("renroren.droid.views.SubmitScriptStep1Fragment")]
    public class SubmitScriptStep1Fragment : MvvmCross.Droid.Support.V4.MvxFragment<SubmitScriptStep1ViewModel>
    {
        /// <summary>
        /// Hands the system's permission answers to the plugin so that its pending
        /// RequestPermissionsAsync calls can complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Permission[] grantResults)
        {
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions,
                grantResults);
        }

        /// <summary>
        /// BindingInflate attaches the layout's MvvmCross bindings to this fragment's view model.
        /// The view from the base call is not used; only the inflated one is returned.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.SubmitScriptStep1Fragment, null);
            var tfButton = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            view.FindViewById<Button>(Resource.Id.button).SetTypeface(tfButton, TypefaceStyle.Normal);
            // Tapping the camera control opens the chooser dialog built in startDialog.
            view.FindViewById(Resource.Id.camera).Click += ((sender, e) => { startDialog(); });

            return view;
        }

        /// <summary>
        /// The positive button runs the gallery command and the negative button runs the camera
        /// command directly, without the permission checks in ImageFromCamera or ImageFromGallery.
        /// </summary>
        private void startDialog()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(Context);
            alert.SetTitle("Add image");
            alert.SetMessage("Take a photo or upload from your photo gallery");
            alert.SetPositiveButton("Gallery", (sender, e) => { ViewModel.SelectPhotoFromGalleryCommand.Execute(); });

            alert.SetNegativeButton("Camera", (sender, e) => { ViewModel.TakePhotoCommand.Execute(); });
            alert.Show();
        }

        /// <summary>
        /// Camera and storage must both be Granted. If either is not, both are requested together
        /// and the returned statuses replace the checked ones. Granted on both runs
        /// TakePhotoCommand; any other result shows the camera alert.
        /// </summary>
        public async void ImageFromCamera()
        {
            var hasCameraAccess = Plugin.Permissions.PermissionsImplementation.Current
                .CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera).Result;

            var hasStorageAccess = Plugin.Permissions.PermissionsImplementation.Current
                .CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage).Result;

            if (hasCameraAccess != Plugin.Permissions.Abstractions.PermissionStatus.Granted ||
                hasStorageAccess != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[]
                {
                    Plugin.Permissions.Abstractions.Permission.Camera,
                    Plugin.Permissions.Abstractions.Permission.Storage
                });
                hasCameraAccess = results[Plugin.Permissions.Abstractions.Permission.Camera];
                hasStorageAccess = results[Plugin.Permissions.Abstractions.Permission.Storage];
            }

            if (hasCameraAccess == Plugin.Permissions.Abstractions.PermissionStatus.Granted &&
                hasStorageAccess == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                ViewModel.TakePhotoCommand.Execute();
            }
            else
            {
                StartCameraAlert();
            }
        }

        /// <summary>
        /// Settings opens this app's system details page; Cancel just closes the alert.
        /// </summary>
        private void StartCameraAlert()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(Context);
            alert.SetTitle("Access to your camera is required");
            alert.SetMessage("Allow  \"Renroren\" to access your camera in order to take a photo of your script.");
            alert.SetNegativeButton("Settings", redirectToSettings);
            alert.SetPositiveButton("Cancel", onClickingCancel);
            alert.Show();
        }

        /// <summary>
        /// Requests Photos access when it is not Granted. Unlike the camera path, only an explicit
        /// Denied blocks; any other status, such as Unknown, still runs
        /// SelectPhotoFromGalleryCommand.
        /// </summary>
        public async Task ImageFromGallery()
        {
            var hasAccessPhotos = await Plugin.Permissions.PermissionsImplementation.Current
                .CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Photos);
            if (hasAccessPhotos != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new[]
                {
                    Plugin.Permissions.Abstractions.Permission.Photos,
                });
                hasAccessPhotos = results[Plugin.Permissions.Abstractions.Permission.Photos];
            }

            if (hasAccessPhotos == Plugin.Permissions.Abstractions.PermissionStatus.Denied)
            {
                StartGalleryAlert();
            }
            else
            {
                ViewModel.SelectPhotoFromGalleryCommand.Execute();
            }
        }

        private void StartGalleryAlert()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(Context);
            alert.SetTitle("Access to your photos is required");
            alert.SetMessage(
                " Allow \"Renroren\" to access your photos in order to submit a script image from your gallery.");
            alert.SetNegativeButton("Settings", redirectToSettings);
            alert.SetPositiveButton("Cancel", onClickingCancel);
            alert.Show();
        }

        /// <summary>
        /// Builds a URI of "package:" plus this app's package name, which opens the system details
        /// page where the user can grant permissions.
        /// </summary>
        private void redirectToSettings(object sender, DialogClickEventArgs e)
        {
            StartActivity(new Intent(
                Android.Provider.Settings.ActionApplicationDetailsSettings,
                Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
        }

        /// <summary>
        /// No action is taken; the alert's button closes the dialog on its own.
        /// </summary>
        private void onClickingCancel(object sender, DialogClickEventArgs e)
        {
        }

        /// <summary>
        /// Handles only an Ok result, whose image URI comes from data.Data. FileName is set from
        /// GetPathToImage first; the file found by GetActualPathFromFile is then decoded. If
        /// decoding returns no bitmap, the method returns early, leaving Image unchanged while
        /// FileName is already set.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);


            if (resultCode == (int) Result.Ok)
            {
                Android.Net.Uri selectedImage = data.Data;
                var pathToImage = GetPathToImage(selectedImage);
                ViewModel.FileName = pathToImage;

                // A FileNotFoundException while reading the file is caught, so Image keeps its
                // previous value.
                try
                {
                    using (var ms = new System.IO.MemoryStream())
                    {
                        var bitmap = Android.Graphics.BitmapFactory.DecodeFile(GetActualPathFromFile(selectedImage));
                        if (bitmap == null) return;
                        // Re-encodes the decoded bitmap as JPEG at quality 50 before its bytes
                        // become the view model's Image.
                        bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 50, ms);

                        var bmpBytes = ms.ToArray();
                        ViewModel.Image = bmpBytes;
                    }
                }
                catch (System.IO.FileNotFoundException e)
                {
                    e.ToString();
                }
            }
        }

        /// <summary>
        /// On SDK 19 and later, document URIs are resolved by provider authority; every other URI
        /// is resolved by its scheme. Any case that matches nothing returns null.
        /// </summary>
        private string GetActualPathFromFile(Android.Net.Uri uri)
        {
            var isKitKat = (int) Android.OS.Build.VERSION.SdkInt >= 19;
            if (isKitKat && DocumentsContract.IsDocumentUri(Context, uri))
            {
                if (isExternalStorageDocument(uri))
                {
                    var docId = DocumentsContract.GetDocumentId(uri);
                    // A document id such as "primary:DCIM/a.jpg" gives type "primary" and the path
                    // external storage directory + "/DCIM/a.jpg". Volumes other than primary fall
                    // through to null.
                    var split = docId.Split(':');
                    var type = split[0];

                    if ("primary".Equals(type, StringComparison.OrdinalIgnoreCase))
                    {
                        return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
                    }
                }

                else if (isDownloadsDocument(uri))
                {
                    var id = DocumentsContract.GetDocumentId(uri);
                    long downloadId;
                    // Download ids must be numeric. For example, "57" is appended to the public
                    // downloads content URI and queried; non-numeric ids return null.
                    if (!long.TryParse(id, out downloadId)) return null;
                    var contentUri = ContentUris.WithAppendedId(
                        Android.Net.Uri.Parse("content://downloads/public_downloads"), downloadId);
                    return getDataColumn(Context, contentUri, null, null);
                }

                else if (isMediaDocument(uri))
                {
                    var docId = DocumentsContract.GetDocumentId(uri);
                    // An id such as "image:42" selects the images table and queries _id=42. A type
                    // other than image, video or audio leaves contentUri null.
                    var split = docId.Split(':');
                    var type = split[0];

                    Android.Net.Uri contentUri = null;
                    if ("image".Equals(type))
                    {
                        contentUri = MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type))
                    {
                        contentUri = MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type))
                    {
                        contentUri = MediaStore.Audio.Media.ExternalContentUri;
                    }

                    var selection = "_id=?";
                    var selectionArgs = new[]
                    {
                        split[1]
                    };
                    return getDataColumn(Context, contentUri, selection, selectionArgs);
                }
            }

            else
            {
                // For a content URI, one from the photos provider returns its last path segment as
                // is; any other content URI is queried for _data.
                if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
                {
                    if (isGooglePhotosUri(uri))
                    {
                        return uri.LastPathSegment;
                    }

                    return getDataColumn(Context, uri, null, null);
                }
                else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
                {
                    // A file URI already carries the filesystem path.
                    return uri.Path;
                }
            }

            return null;
        }

        /// <summary>
        /// Queries only the _data column and returns its value from the first row. It returns null
        /// when the cursor is null or has no rows.
        /// </summary>
        public static string getDataColumn(Android.Content.Context context, Android.Net.Uri uri, string selection,
            string[] selectionArgs)
        {
            Android.Database.ICursor cursor = null;
            var column = "_data";
            string[] projection = {
                column
            };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                // The cursor is closed in every case, including the early return and any exception
                // thrown by the query.
                if (cursor != null)
                    cursor.Close();
            }

            return null;
        }

        /// <summary>
        /// This helper and the three below compare the URI's authority exactly and case-sensitively
        /// with one fixed provider name.
        /// </summary>
        public static bool isExternalStorageDocument(Android.Net.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        public static bool isDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        public static bool isMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        public static bool isGooglePhotosUri(Android.Net.Uri uri)
        {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }


        /// <summary>
        /// Uses two queries. The first reads column 0 of the given URI as a document id. The second
        /// looks that id up in the external images table and returns its Data column, or null if
        /// there is no cursor or no row.
        /// </summary>
        private String GetPathToImage(Android.Net.Uri uri)
        {
            string doc_id = "";
            using (var c1 = Android.App.Application.Context.ContentResolver.Query(uri, null, null, null, null))
            {
                c1.MoveToFirst();
                string document_id = c1.GetString(0);
                // Keeps the text after the last colon: "image:1234" gives "1234". An id with no
                // colon is kept whole, since LastIndexOf returns -1 and the substring starts at 0.
                doc_id = document_id.Substring(document_id.LastIndexOf(":") + 1);
            }

            string path = null;

            // Matches the images table's Id column against the extracted id.
            string selection = MediaStore.Images.Media.InterfaceConsts.Id + " =? ";
            using (var cursor = Android.App.Application.Context.ContentResolver.Query(
                       MediaStore.Images.Media
                           .ExternalContentUri, //This is the URI of the table that the query will run on( The types of Uri different uri belongs to different metadata tables)
                       null, selection, new string[] {doc_id}, null))
            {
                if (cursor == null) return path;
                var columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                if (!cursor.MoveToFirst()) return path;
                path = cursor.GetString(columnIndex);
            }

            return path;
        }
    }
}
