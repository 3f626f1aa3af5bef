/*
 * Serves as the NFC screen that another app starts with an Intent naming a command and carrying
 * its parameters. OnCreate sets up logging and the layout, and it reads an optional shipment from
 * the Intent. The first OnResume of each instance reads the remaining extras, styles the screen,
 * fills the container list and initializes the shared Communication instance. Every tag tapped
 * afterwards reaches OnTagDiscovered, which hands an open NDEF connection to ReceiveMessage.
 * ReceiveMessage dispatches on the stored command, updates and transmits the shipment when one is
 * loaded, and returns a JSON LockData to the caller through SetResult. The fields filled in
 * OnResume are read by every later tag event, so OnResume must run before a tag is handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Nfc;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Nfc.Tech;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Graphics;
using Android.Graphics.Drawables;

using Newtonsoft.Json;

using Xamarin.Essentials;

using Acr.UserDialogs;

using BRIDALIA.Loggers;

using PrineVio.NFC.Droid.App.Adapters.ListView;
using PrineVio.NFC.Droid.App.Providers;
using PrineVio.NFC.Droid.App.Helpers;

using PrineVio.NFC.Droid.BO;
using PrineVio.NFC.Droid.BO.Enums;
using PrineVio.NFC.Droid.BO.Retail;
using PrineVio.NFC.Droid.BO.Contracts;
using PrineVio.NFC.Droid.BO.BinaryData;
using PrineVio.NFC.Droid.BO.Exceptions;
using PrineVio.NFC.Droid.Comm;
using PrineVio.NFC.Droid.Utilities;

using Environment = System.Environment;
using FileSystem = PrineVio.NFC.Droid.Utilities.FileSystem;

namespace PrineVio.NFC.Droid.App
{
    [Activity(Name = "eu.prinevio.nfc.MainActivity", Label = "@string/app_name", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/AppTheme.NoActionBar", MainLauncher = true, Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MainActivity : AppCompatActivity, NfcAdapter.IReaderCallback
    {
        #region fields

        /// <summary>
        /// Raw lock data from the Intent. It is passed to most Communication calls, and in
        /// single-lock mode (no shipment) GetSystemId and GetBoxId parse it.
        /// </summary>
        byte[] lockDataBytes;
        /// <summary>
        /// Owner field for Command.Register, read as a byte array.
        /// </summary>
        byte[] ownerField;
        /// <summary>
        /// Owner fields for the submit and pickup family of commands. They are parsed from a JSON
        /// string stored under the same extra key that Register reads as bytes.
        /// </summary>
        IList<byte[]> ownerFields;
        byte[] seals;

        /// <summary>
        /// Stays Guid.Empty when the extra is missing or cannot be parsed, because Guid.TryParse
        /// writes the default value on failure.
        /// </summary>
        Guid transactionId;

        /// <summary>
        /// Passed only to PickupAsync.
        /// </summary>
        bool sharedField;

        string toolbarTitle;
        string backgroundFile;
        string backgroundColor;
        string foregroundColor;
        string accentColor;
        string baseUrl;

        /// <summary>
        /// Zero means no code. The value appears in the logs only as "none" or masked as "****".
        /// </summary>
        int adminCode;

        /// <summary>
        /// Non-null only when the launching Intent carried a shipment. This choice between shipment
        /// mode and single-lock mode steers SetupCommunication, the list view and the end of
        /// ReceiveMessage.
        /// </summary>
        Shipment shipment;

        /// <summary>
        /// Read as an int extra and cast to uint, so a negative value wraps; for example -1 becomes
        /// 4294967295.
        /// </summary>
        uint erpSystemId;

        State lockState;

        string appFilesPath;
        /// <summary>
        /// Registration key handed to the registration module in SetupCommunication.
        /// </summary>
        string registrationKey = StringResolver.Decode(-1132513206);

        Android.Support.V7.Widget.Toolbar toolbar;
        Android.Support.V7.Widget.Toolbar trialToolbar;
        
        string partnerKey;

        /// <summary>
        /// Created in OnResume only in shipment mode.
        /// </summary>
        ShipmentProvider shipmentProvider;

        string userKey;
        string deviceKey;
        /// <summary>
        /// Defaults to true when the extra is absent. It is forwarded to every single-lock
        /// Communication call that takes it.
        /// </summary>
        bool linkedToTms;

        /// <summary>
        /// Parsed once in OnResume. It selects the extras that are read, the sort order of the
        /// container list and the operation that ReceiveMessage performs on each tag.
        /// </summary>
        Command command;
        /// <summary>
        /// Ensures that Intent parsing and setup in OnResume happen once per activity instance,
        /// even though OnResume runs again after each pause.
        /// </summary>
        bool initialized;
        Android.Support.Design.Widget.FloatingActionButton fab;

        string logoFilename;

        NfcAdapter nfcAdapter;
        /// <summary>
        /// Handed to the Communication instance before each tag is processed.
        /// </summary>
        Vibrator vibrator;

        ContainerListViewAdapter containerListViewAdapter;

        #endregion fields

        #region public

        #region overrides

        /// <summary>
        /// No menu resource is inflated. Returning true still reports the menu as handled.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }
               
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;

            // The About item is consumed without doing anything. Every other item goes to the base
            // implementation.
            if (id == Resource.Id.action_settings_about)
            {
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Called by reader mode for each tag. It connects over NDEF, lets ReceiveMessage run the
        /// current command, closes the connection and gives short haptic feedback. Any exception is
        /// only logged.
        /// </summary>
        public async void OnTagDiscovered(Android.Nfc.Tag tag)
        {
            Ndef ndef;

            try
            {
                // Ndef.Get yields null for a tag without NDEF support. The exception that Connect
                // then raises is logged by the catch below.
                ndef = Ndef.Get(tag);
                ndef.Connect();

                await ReceiveMessage(ndef);

                ndef.Close();

                // A 100 ms pulse confirms that the tag finished processing.
                Vibrate(100);

                ndef = null;
            }
            catch (Exception ex)
            {
                // Not rethrown: an exception leaving this async void callback would end the app.
                ApplicationLogger.LogError("Error:processing nfc-message", ex);
            }
        }

        /// <summary>
        /// Startup order matters: the logger comes first so that every later step can log, and a
        /// failure here is logged and rethrown so that the activity does not start
        /// half-initialized.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetupLogger();
                ApplicationLogger.LogInfo("logger has been set up successfully");

                // The log service receives the same folder and prefix that SetupLogger gave the
                // logger.
                StartService(new Intent(this, typeof(Services.LogService)).PutExtra(Constants.IntentLogLocation, ApplicationLogger.LogFolder).PutExtra(Constants.IntentFilePrefix, ApplicationLogger.LogPrefix));

                vibrator = (Vibrator)GetSystemService(Context.VibratorService);
            
                SetContentView(Resource.Layout.activity_main);
            
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);
            
                // The version line is built from the current year and the installed app version.
                FindViewById<TextView>(Resource.Id.version).Text = string.Format(StringResolver.Decode(-1132513238), DateTime.Now.Year, AppInfo.VersionString);
            
                trialToolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.trialToolbar);
                trialToolbar.Visibility = ViewStates.Gone;
            
                // A shipment serialized as JSON in the Intent switches the activity into shipment
                // mode for its whole lifetime.
                string shpmt = Intent.GetStringExtra(StringResolver.Decode(-1132513327));
            
                ApplicationLogger.LogInfo($"logger initialized with shipment from last session: {shpmt}");
            
                if (!string.IsNullOrEmpty(shpmt))
                {
                    shipment = JsonConvert.DeserializeObject<Shipment>(shpmt);
            
                    // ShipmentProvider looks shipments up on disk by Id, so a shipment without one
                    // gets a fresh GUID.
                    if (string.IsNullOrEmpty(shipment.Id))
                    {
                        shipment.Id = Guid.NewGuid().ToString();
                    }
                    
                    // The shipment is stamped with the serial of this handheld.
                    shipment.HandheldUid = Build.Serial;
                }
            
                // Before a fixed cutoff date, the raw resource cert is written out as a file, and
                // in single-lock mode a red status bar and a visible trial toolbar are shown.
                if (DateTime.Now < new DateTime(2021, 1, 1))
                {
                    FileSystem.GenerateFileFromRawResource(StringResolver.Decode(-1132513386), AppInfo.PackageName, Resource.Raw.cert);
            
                    if (shipment == null)
                    {
                        Window.SetStatusBarColor(Color.Red);
            
                        trialToolbar.SetTitleTextColor((int)Color.Yellow);
                        trialToolbar.SetBackgroundColor(Color.Red);
                        trialToolbar.Title = StringResolver.Decode(-1132513359);
            
                        trialToolbar.Visibility = ViewStates.Visible;
                    }
                }

                // Acr.UserDialogs needs a host activity before any dialog or toast can be shown.
                UserDialogs.Init(this);

                Nfc.CurrentActivity = this;

                nfcAdapter = NfcAdapter.GetDefaultAdapter(this);
            }
            catch (System.Exception ex)
            {
                ApplicationLogger.LogError("initialization phase not completed successfully", ex);

                throw;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Reader mode is turned off and on again at every resume, for NFC-A tags only and with
            // no extras bundle. Tags therefore reach OnTagDiscovered instead of arriving as
            // Intents.
            nfcAdapter.DisableReaderMode(this);
            nfcAdapter.EnableReaderMode(this, this,
                            NfcReaderFlags.NfcA,
                            null);

            fab = FindViewById<Android.Support.Design.Widget.FloatingActionButton>(Resource.Id.fab);
            // Removing the handler before adding it keeps exactly one click subscription, however
            // often the activity resumes.
            fab.Click -= FabOnClick;
            fab.Click += FabOnClick;

            // Later resumes only re-arm NFC and the button. Everything below runs once per
            // instance.
            if (initialized)
            {
                return;
            }

            initialized = true;

            ApplicationLogger.LogInfo("Entered OnResume");

            try
            {
                logoFilename = Intent.GetStringExtra(StringResolver.Decode(-1132513577));

                ApplicationLogger.LogInfo($"IconFilename: {logoFilename}");

                string comm = Intent.GetStringExtra(StringResolver.Decode(-1132513618));

                ApplicationLogger.LogInfo($"COMMAND: {comm}");

                // A missing command falls back to a default string. Text that does not parse as a
                // Command becomes None, which closes the activity further down.
                if (comm == null)
                {
                    comm = StringResolver.Decode(-1132513689);
                }

                if (!Enum.TryParse<Command>(comm, out command))
                {
                    command = Command.None;
                }

                if(!command.Equals(Command.None))
                {
                    partnerKey = Intent.GetStringExtra(StringResolver.Decode(-1132513684));

                    ApplicationLogger.LogInfo($"partnerKey: {partnerKey}");

                    // The literal text "null", in any case (for example "NULL"), is treated as an
                    // empty partner key.
                    if (!string.IsNullOrEmpty(partnerKey) && partnerKey.ToLowerInvariant() == "null")
                    {
                        partnerKey = string.Empty;
                    }

                    baseUrl = Intent.GetStringExtra(StringResolver.Decode(-1132514614));
                    ApplicationLogger.LogInfo($"{nameof(baseUrl)}: {baseUrl}");

                    // The provider, which reads and writes shipments on disk and transmits them,
                    // is only needed in shipment mode.
                    if (shipment != null)
                    {
                        shipmentProvider = new ShipmentProvider(partnerKey, baseUrl);
                    }

                    userKey = Intent.GetStringExtra(StringResolver.Decode(-1132513740));
                    ApplicationLogger.LogInfo($"userKey: {userKey}");

                    deviceKey = Intent.GetStringExtra(StringResolver.Decode(-1132513801));
                    ApplicationLogger.LogInfo($"deviceKey: {deviceKey}");

                    linkedToTms = Intent.GetBooleanExtra(StringResolver.Decode(-1132513878), true);
                    ApplicationLogger.LogInfo($"{nameof(linkedToTms)}: {linkedToTms}");

                    lockDataBytes = Intent.GetByteArrayExtra(StringResolver.Decode(-1132514047));

                    ApplicationLogger.LogInfo($"lockData: {(lockDataBytes == null ? "empty" : "arrived on Android Side not as JSON String")}");

                    toolbarTitle = Intent.GetStringExtra(StringResolver.Decode(-1132514076));
                    ApplicationLogger.LogInfo($"{nameof(toolbarTitle)}: {toolbarTitle}");

                    if (string.IsNullOrEmpty(toolbarTitle))
                    {
                        toolbarTitle = StringResolver.Decode(-1132514141);
                    }

                    Title = toolbarTitle;

                    // The subtitle is shown only when the partner key is not blank; a key of "  "
                    // shows none.
                    if (!string.IsNullOrEmpty(partnerKey?.Trim()))
                    {
                        toolbar.Subtitle = string.Concat(StringResolver.Decode(-1132514126), partnerKey);
                    }

                    toolbar.Title = toolbarTitle;

                    foregroundColor = Intent.GetStringExtra(StringResolver.Decode(-1132514234));
                    ApplicationLogger.LogInfo($"{nameof(foregroundColor)}: {foregroundColor}");

                    // Colors may arrive without a hash; for example "FF0000" becomes "#FF0000" so
                    // that Color.ParseColor accepts it.
                    if (foregroundColor != null && !foregroundColor.StartsWith('#'))
                    {
                        foregroundColor = '#' + foregroundColor;
                    }

                    accentColor = Intent.GetStringExtra(StringResolver.Decode(-1132514293));
                    ApplicationLogger.LogInfo($"{nameof(accentColor)}: {accentColor}");

                    if (accentColor != null && !accentColor.StartsWith('#'))
                    {
                        accentColor = '#' + accentColor;
                    }

                    // Each command reads only the extras it needs. The reads that follow this
                    // switch are shared by all commands.
                    switch (command)
                    {
                        case Command.PrepareShipment:
                            // A shipment already saved on disk replaces the one from the Intent,
                            // so earlier tag results survive a restart. A new shipment gets its
                            // PINs generated and its obsolete locks recognized instead.
                            if (shipmentProvider.ShipmentExists(shipment.Id))
                            {
                                shipment = shipmentProvider.GetShipmentFromDisk(shipment.Id);
                            }
                            else
                            {
                                shipment.Tenant.Partner.Customer.Destination.GeneratePINs();

                                shipment.Containers?.ToList().ForEach(e => e.SecurityLock.AutoRecognizeObsoletLock(e.SecurityLock));
                            }

                            break;
                        case Command.ReadyForShipping:
                            // For shipping, the provider supplies the shipment by Id instead of
                            // the Intent copy.
                            shipment = shipmentProvider.GetShipmentForShipping(shipment.Id);

                            break;
                        case Command.Register:
                            ownerField = Intent.GetByteArrayExtra(StringResolver.Decode(-1132514358));
                            break;
                        case Command.Submit:
                        case Command.CorrectSubmission:
                        case Command.Pickup:
                        case Command.CorrectPickup:
                            // This key holds a JSON list of byte arrays for these four commands,
                            // while Register reads the same key as a single byte array.
                            string ownerFieldJson = Intent.GetStringExtra(StringResolver.Decode(-1132514358));

                            if (!string.IsNullOrEmpty(ownerFieldJson))
                            {
                                ownerFields = JsonConvert.DeserializeObject<List<byte[]>>(ownerFieldJson);
                            }

                            break;
                        case Command.SetState:
                            // -1 marks a missing state extra.
                            int state = Intent.GetIntExtra(StringResolver.Decode(-1132514334), -1);

                            if (state == -1)
                            {
                                SetResult(Result.Canceled);
                                Finish();
                            }

                            lockState = (State)state;

                            break;
                        case Command.ReturnShipment:
                        case Command.ContainerReturned:
                            break;
                    }
                
                    backgroundFile = Intent.GetStringExtra(StringResolver.Decode(-1132514322)) ?? "locks_background.png";

                    ApplicationLogger.LogInfo("File to load as background: " + backgroundFile);

                    backgroundFile = backgroundFile?.Replace("code://", string.Empty);

                    backgroundColor = Intent.GetStringExtra(StringResolver.Decode(-1132514387));
                    ApplicationLogger.LogInfo($"backgroundColor: {backgroundColor}");

                    if (backgroundColor != null && !backgroundColor.StartsWith('#'))
                    {
                        backgroundColor = '#' + backgroundColor;
                    }

                    ApplicationLogger.LogInfo("Before setting background");

                    // This step needs the fab looked up earlier in OnResume and the foreground and
                    // accent colors read above.
                    SetBackgroundAndColor();

                    ApplicationLogger.LogInfo("After setting background");

                    adminCode = Intent.GetIntExtra(StringResolver.Decode(-1132514663), 0);
                    ApplicationLogger.LogInfo($"{nameof(adminCode)}: {(adminCode == 0 ? "none" : "****")}");

                    // The int extra is cast to uint, so a value of 5 stays 5 and -1 wraps as
                    // described at the field.
                    erpSystemId = (uint)Intent.GetIntExtra(StringResolver.Decode(-1132514724), 0);
                    ApplicationLogger.LogInfo($"{nameof(erpSystemId)}: {erpSystemId}");

                    seals = Intent.GetByteArrayExtra(StringResolver.Decode(-1132514811));

                    ApplicationLogger.LogInfo($"seals: {(seals == null ? "empty" : BitConverter.ToString(seals))}");

                    // The return value is ignored. An unparsable id leaves transactionId at
                    // Guid.Empty.
                    Guid.TryParse(Intent.GetStringExtra(StringResolver.Decode(-1132514868)), out transactionId);
                    ApplicationLogger.LogInfo($"transactionId: {transactionId}");

                    sharedField = Intent.GetBooleanExtra(StringResolver.Decode(-1132514933), false);
                    ApplicationLogger.LogInfo($"{nameof(sharedField)}: {sharedField}");

                    // The list is built from the shipment loaded in the switch above and stays
                    // empty in single-lock mode.
                    RefreshContainerListView();

                    ApplicationLogger.LogInfo("Command evaluation complete");
                    
                    // Must follow the reads above, because registration ids come from the shipment
                    // mode or from lockDataBytes.
                    SetupCommunication();
                    
                    ApplicationLogger.LogInfo("Communication to TMS properly initialized");
                }
                else
                {
                    // With no valid command there is nothing to do, so the activity closes.
                    // SetupLogo below still runs.
                    ApplicationLogger.LogInfo("Empty command");
                    
                	this.Finish();
                }

                ApplicationLogger.LogInfo("starting to log intent");

                SetupLogo();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("processing messages from TMS failed. RC", ex);

                throw;
            }
        }

        #endregion overrides

        /// <summary>
        /// Finds the first container whose SLId matches. Find returns null when nothing matches,
        /// and IndexOf then reports -1.
        /// </summary>
        public int GetContainerIndex(LockData lockData)
        {
            return shipment.Containers.IndexOf(shipment.Containers.ToList().Find(e => e.SLId == lockData.SLId));
        }

        #endregion public

        #region private

        #region misc

        #region communication

        /// <summary>
        /// A HEAD probe runs first, and an unreachable URL yields null. An empty body or bytes that
        /// BitmapFactory cannot decode also yield null. Other exceptions are logged and passed on
        /// to the caller.
        /// </summary>
        Bitmap GetImageBitmapFromUrl(string url)
        {
            try
            {
                if (!CheckUrlStatus(url))
                {
                    return null;
                }

                Bitmap imageBitmap = null;

                using (var webClient = new System.Net.WebClient())
                {
                    var imageBytes = webClient.DownloadData(url);
                    
                    if (imageBytes != null && imageBytes.Length > 0)
                    {
                        imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                    }
                }

                return imageBitmap;
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError($"Error:{nameof(GetImageBitmapFromUrl)}", ex);

                throw ex;
            }
        }

        /// <summary>
        /// Any exception counts as unreachable, including a timeout after 1500 ms or an HTTP error
        /// status, which WebRequest reports as a WebException. The response is disposed immediately
        /// because only the status matters.
        /// </summary>
        bool CheckUrlStatus(string url)
        {
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create(url);
                req.Timeout = 1500;
                req.Method = "HEAD";
            
                req.GetResponse().Dispose();
            }
            catch
            {
                return false;
            }

            return true;
        }
            
        /// <summary>
        /// Parses lockDataBytes as common lock data and returns its system id. This is used for
        /// registration in single-lock mode.
        /// </summary>
        uint GetSystemId()
        {
            return LockDataBase.FromByteArray<CommonLockData>(lockDataBytes).SystemId;
        }

        /// <summary>
        /// Appends four zeros to the decimal system id; system id 1234 gives box id "12340000".
        /// </summary>
        string GetBoxId()
        {
            return LockDataBase.FromByteArray<CommonLockData>(lockDataBytes).SystemId.ToString() + "0000";
        }

        #endregion communication

        #region gui

        /// <summary>
        /// logoFilename is treated as a URL. Errors are only logged, so a missing logo never stops
        /// startup, and a null bitmap simply leaves the image view empty.
        /// </summary>
        void SetupLogo()
        {
            try
            {
                ImageView imageView = FindViewById<ImageView>(Resource.Id.backgroundImage);

                if (!string.IsNullOrEmpty(logoFilename))
                {
                    ApplicationLogger.LogInfo("filename for logo on toolbar: " + logoFilename + " not empty -> load file from phone");
                    
                    Bitmap image = GetImageBitmapFromUrl(logoFilename);

                    imageView.SetImageBitmap(image);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError($"Error: {nameof(SetupLogo)}", ex);
            }
        }

        void SetBackgroundAndColor()
        {
            // Records the last step reached, so the error log shows which call failed.
            int pos = 0;

            try
            {
                // Only a supplied background color triggers restyling. Without one, the theme
                // colors remain.
                if (backgroundColor != null)
                {                  
                    pos = 1;
                    // Short hex values are padded with F to seven characters; for example "#0A"
                    // becomes "#0AFFFF". Longer forms such as "#AARRGGBB" pass through unchanged.
                    var primaryColor = Color.ParseColor(backgroundColor.PadRight(7, 'F'));
                    
                    pos = 2;
                    var secondaryColor = Color.ParseColor(foregroundColor.PadRight(7, 'F'));

                    pos = 3;
                    // The translucent status flag is cleared and drawing of the system bar
                    // backgrounds is enabled, which lets the status and navigation bars take the
                    // custom color.
                    Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                    pos = 4;
                    Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                    pos = 5;
                    Window.SetStatusBarColor(primaryColor);
                    pos = 6;
                    Window.SetNavigationBarColor(primaryColor);
                    
                    pos = 7;

                    // A single empty state set matches every view state, so the accent tint
                    // applies whether the button is pressed or not.
                    fab.BackgroundTintList = new Android.Content.Res.ColorStateList(new int[][]
                    {
                        new int[0] // Empty array as default value
                    }, new int[]
                    {
                        Color.ParseColor(accentColor.PadRight(7, 'F'))
                    });

                    pos = 8;
                    // The white save icon is the default. It is replaced by the dark storage icon
                    // when a real foreground color (not just "#") was given.
                    fab.SetImageResource(Resource.Drawable.ic_content_save_white_36dp);
                    
                    pos = 9;
                    if (foregroundColor != null && foregroundColor != "#")
                    {
                        pos = 10;
                        fab.SetImageResource(Resource.Drawable.ic_sd_storage_black_36dp);
                    }

                    if (toolbar != null)
                    {
                        pos = 11;
                        toolbar.SetTitleTextColor(secondaryColor);
                     
                        pos = 12;
                        toolbar.SetBackgroundColor(primaryColor);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError($"Error: {nameof(SetBackgroundAndColor)}, value of 'pos': {pos}", ex);
            }
        }
        #endregion gui

        #region container

        /// <summary>
        /// Appends the serialized tag result to the lock history of the matching container. It does
        /// nothing when no container has that SLId.
        /// </summary>
        void AddLockData(LockData lockData)
        {
            int index = GetContainerIndex(lockData);

            if (index > -1)
            {
                shipment.Containers[index].SecurityLock.LockData.Add(lockData.ToByteArray());
            }
        }


        /// <summary>
        /// A true state stamps the current time and false stamps DateTime.MinValue. The list sorts
        /// by this stamp in descending order, so reset containers fall to the bottom of their
        /// group.
        /// </summary>
        public void SetPrepared(LockData lockData, bool state = false)
        {
            int index = GetContainerIndex(lockData);

            shipment.Containers[index].SecurityLock.Prepared = state;
            shipment.Containers[index].SecurityLock.LastSuccsesfullyModifiedState = (shipment.Containers[index].SecurityLock.Prepared) ? DateTime.Now : DateTime.MinValue;
        }

        /// <summary>
        /// Same pattern as SetPrepared, applied to the Ready flag used for shipping.
        /// </summary>
        void SetReady(LockData lockData, bool state)
        {
            int index = GetContainerIndex(lockData);

            shipment.Containers[index].SecurityLock.Ready = state;
            shipment.Containers[index].SecurityLock.LastSuccsesfullyModifiedState = (shipment.Containers[index].SecurityLock.Ready) ? DateTime.Now : DateTime.MinValue;
        }

        /// <summary>
        /// Same pattern as SetPrepared, applied to the Returned flag used for returns.
        /// </summary>
        void SetReturned(LockData lockData, bool state)
        {
            int index = GetContainerIndex(lockData);

            shipment.Containers[index].SecurityLock.Returned = state;
            shipment.Containers[index].SecurityLock.LastSuccsesfullyModifiedState = (shipment.Containers[index].SecurityLock.Returned) ? DateTime.Now : DateTime.MinValue;
        }

        #endregion container

        #region misc

        /// <summary>
        /// Vibrates for the given number of milliseconds. API level 26 and later take a one-shot
        /// VibrationEffect at default amplitude, and older versions use the duration overload.
        /// </summary>
        void Vibrate(long value)
        {
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                VibrationEffect vibrationEffect = VibrationEffect.CreateOneShot(value, VibrationEffect.DefaultAmplitude);
                ((Vibrator)GetSystemService(Android.Content.Context.VibratorService)).Vibrate(vibrationEffect);
            }
            else
            {
                ((Vibrator)GetSystemService(Android.Content.Context.VibratorService)).Vibrate(value);
            }
        }

        /// <summary>
        /// Closes without setting a result here. The caller therefore gets the last result set by
        /// ReceiveMessage, or the activity default of canceled if no tag was processed.
        /// </summary>
        void FabOnClick(object sender, EventArgs e)
        {
            Finish();
        }

        #endregion misc

        #region signals

        /// <summary>
        /// Tag callbacks from reader mode arrive off the main thread, so the adapter is rebuilt on
        /// the UI thread. OrderBy on a bool puts false first, so unfinished containers lead and,
        /// within each group, the most recently modified come first.
        /// </summary>
        void RefreshContainerListView()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (shipment != null)
                {
                    if (shipment?.Containers != null && shipment.Containers.Any())
                    {
                        var listView = FindViewById<ListView>(Resource.Id.containerListView);

                        if (command == Command.PrepareShipment)
                        {
                            containerListViewAdapter = new ContainerListViewAdapter(this, shipment.Containers.OrderBy(e => e.IsPrepared).ThenByDescending(e => e.SecurityLock.LastSuccsesfullyModifiedState).ToList(), Command.PrepareShipment);
                        }
                        else if (command == Command.ReadyForShipping)
                        {
                            containerListViewAdapter = new ContainerListViewAdapter(this, shipment.Containers.OrderBy(e => e.IsReady).ThenByDescending(e => e.SecurityLock.LastSuccsesfullyModifiedState).ToList(), Command.ReadyForShipping);
                        }
                        else
                        {
                            // Every command other than preparation and shipping uses the return
                            // ordering and the ContainerReturned adapter mode.
                            containerListViewAdapter = new ContainerListViewAdapter(this, shipment.Containers.OrderBy(e => e.IsReturned).ThenByDescending(e => e.SecurityLock.LastSuccsesfullyModifiedState).ToList(), Command.ContainerReturned);
                        }

                        listView.Adapter = containerListViewAdapter;
                        containerListViewAdapter.NotifyDataSetChanged();
                    }
                }
            });
        }

        #endregion signals
        #endregion misc

        #region communication routines
        #region async functions

        /// <summary>
        /// Runs the stored command against the connected tag. The result goes back through
        /// SetResult as JSON, and errors are turned into a canceled result or a toast depending on
        /// the mode.
        /// </summary>
        async Task ReceiveMessage(Ndef ndef)
        {
            Intent result = new Intent();
            LockData lockData = null;

            string errorDescription = string.Empty;
            string errorType = string.Empty;

            try
            {
                // Communication is a shared instance, so it receives this activity's vibrator
                // before each operation.
                Communication.Instance.Vibrator = this.vibrator;

                LogIntentValues();

                bool success = false;

                switch (command)
                {
                    case Command.PrepareShipment:
                        lockData = await Communication.Instance.PrepareShipmentAsync(ndef, shipment);

                        // The tag data is appended and saved before transmission, so it stays on
                        // disk even if sending fails.
                        AddLockData(lockData);

                        shipmentProvider.SaveShipmentOnDisk(shipment);
                        // The container is marked prepared before sending, so the transmitted
                        // shipment carries the flag. Afterwards it is set to the real outcome of
                        // the transmission.
                        SetPrepared(lockData, true);

                        success = shipmentProvider.PrepareShipment(shipment);
                        RemoveContainerFromDeliveryFileIfSuccess(success);
                        ShowTransmissionResult(success, lockData);

                        SetPrepared(lockData, success);
                        
                        RefreshContainerListView();

                        shipmentProvider.SaveShipmentOnDisk(shipment);

                        // The activity closes once the shipment reports every container as
                        // prepared.
                        FinishIfShipmentCompleted(shipment.IsPrepared);

                        break;
                    case Command.ReadyForShipping:
                        lockData = await Communication.Instance.ReadyForShippingAsync(ndef, shipment);

                        AddLockData(lockData);

                        SetReady(lockData, true);

                        // Shipping follows the same mark, transmit and correct sequence as
                        // preparation, but the shipment is not saved to disk in this branch.
                        success = shipmentProvider.ReadyForShipping(shipment);
                        RemoveContainerFromDeliveryFileIfSuccess(success);
                        ShowTransmissionResult(success, lockData);

                        SetReady(lockData, success);

                        RefreshContainerListView();

                        FinishIfShipmentCompleted(shipment.IsReady);

                        break;
                    case Command.Submit:
                        lockData = await Communication.Instance.SubmitAsync(ndef, lockDataBytes, ownerFields, seals, userKey, transactionId, linkedToTms);
                        break;
                    case Command.CorrectSubmission:
                        lockData = await Communication.Instance.CorrectSubmissionAsync(ndef, lockDataBytes, seals, erpSystemId, userKey, transactionId, linkedToTms);
                        break;
                    case Command.Pickup:
                        lockData = await Communication.Instance.PickupAsync(ndef, lockDataBytes, ownerFields, seals, userKey, transactionId, sharedField, linkedToTms);
                        break;
                    case Command.CorrectPickup:
                        lockData = await Communication.Instance.CorrectPickupAsync(ndef, lockDataBytes, seals, erpSystemId, userKey, transactionId, linkedToTms);
                        break;
                    case Command.Register:
                        lockData = await Communication.Instance.RegisterAsync(ndef, deviceKey, userKey, lockDataBytes, ownerField, linkedToTms, false);
                        break;
                    case Command.Unregister:
                        lockData = await Communication.Instance.UnregisterAsync(ndef, deviceKey, userKey, lockDataBytes, linkedToTms);
                        break;
                    case Command.ReturnShipment:
                    case Command.ContainerReturned:
                        lockData = await Communication.Instance.ReturnShipmentAsync(ndef, shipment);

                        // The provider applies the returned lock data to the shipment before it is
                        // appended to the container history.
                        shipmentProvider.ApplyLockData(ref shipment, lockData);
                        AddLockData(lockData);

                        SetReturned(lockData, true);

                        success = shipmentProvider.ReturnShipment(shipment);
                        RemoveContainerFromDeliveryFileIfSuccess(success);
                        ShowTransmissionResult(success, lockData);

                        SetReturned(lockData, success);

                        RefreshContainerListView();

                        break;
                    case Command.UnregisterSLId:
                        // This overload takes no tag. It works from the device key, user key and
                        // ERP system id alone.
                        lockData = await Communication.Instance.UnregisterAsync(deviceKey, userKey, erpSystemId);
                        break;
                    case Command.Identify:
                        lockData = await Communication.Instance.IdentifyAsync(ndef, lockDataBytes);
                        break;
                    case Command.SetState:
                        lockData = await Communication.Instance.SetStateAsync(ndef, lockDataBytes, lockState);
                        break;
                }

                // A null lockData serializes as "null". The caller always receives a JSON string
                // under this key.
                result.PutExtra(StringResolver.Decode(-1132513075), JsonConvert.SerializeObject(lockData));

                SetResult(Result.Ok, result);
                
                ApplicationLogger.LogInfo("((((( bin jetzt auf Setresult(Result.Ok ))))))");
            }
            catch (PrineVio.NFC.Droid.BO.Exceptions.UnlicensedException)
            {
                errorType = LocalizedStrings.GetUnlicensedText();
            }
            catch (PrineVio.NFC.Droid.BO.Exceptions.RegistrationExpiredException)
            {
                errorType = LocalizedStrings.GetRegistrationExpiredText();
            }
            catch (PrineVio.NFC.Droid.BO.Exceptions.RegistrationLimitExceededException)
            {
                errorType = LocalizedStrings.GetRegistrationLimitExceededText();
            }
            catch (PrineVio.NFC.Droid.BO.Exceptions.LocalizedException ex)
            {
                errorType = ex.GetType().Name;
                errorDescription = LocalizedExceptionDescription(ex);
            }
            catch (System.Exception ex)
            {
                errorType = ex.GetType().Name;
                errorDescription = ex.Message;
            }

            // In single-lock mode any error sends back an empty LockData with a canceled result.
            // Because lockData is then non-null, the activity always closes after an error, and
            // after success whenever the operation returned data.
            if (shipment == null)
            {
                if (!string.IsNullOrEmpty(errorType))
                {
                    ApplicationLogger.LogError("exception occurred during gy==null");

                    lockData = new LockData();
                    
                    result.PutExtra(StringResolver.Decode(-1132513075), JsonConvert.SerializeObject(lockData));
                    SetResult(Result.Canceled, result);
                }

                if (lockData != null)
                {
                    Finish();
                }
            }
            else
            {
                // Shipment mode keeps the activity open for further tags and only shows described
                // errors, for 10 seconds.
                if (!string.IsNullOrEmpty(errorDescription))
                {
                    DialogHelpers.ShowToast(MessageType.Error, errorDescription, 10000);
                }
            }
        }

        /// <summary>
        /// Maps each known exception type to its localized text, filling in details such as the
        /// SLId or status. Cases are tested top to bottom and the first match wins. Unmatched types
        /// give "unknown error".
        /// </summary>
        string LocalizedExceptionDescription(BO.Exceptions.LocalizedException ex)
        {
            switch (ex)
            {
                case ContainerAlreadyRegisteredException exp:
                    return string.Format(LocalizedStrings.GetContainerAlreadyRegisteredText(), exp.SLId);
                case BO.Exceptions.ArgumentException exp:
                    return string.Format(LocalizedStrings.GetInvalidArgumentText(), exp.Message);
                case CommunicationException exp:
                    return LocalizedStrings.GetCommunicationFailedText();
                case ContainerNotRegisteredException exp:
                    return string.Format(LocalizedStrings.GetContainerNotRegisteredText(), exp.SLId);
                case ContainerNotSubmittedException exp:
                    return string.Format(LocalizedStrings.GetContainerNotSubmittedText(), exp.CurrentSLId, exp.Status);
                case ContainerNotVerifiedException exp:
                    return string.Format(LocalizedStrings.GetContainerNotVerifiedText(), exp.SLId, exp.Status);
                case ContainerNotFoundException exp:
                    return string.Format(LocalizedStrings.GetContainerNotFoundText(), exp.SLId);
                case ContainerPickupNotCorrectableException exp:
                    return string.Format(LocalizedStrings.GetContainerPickupNotCorrectableText(), exp.SLId);
                case ContainerSubmissionNotCorrectableException exp:
                    return string.Format(LocalizedStrings.GetContainerSubmissionNotCorrectableText(), exp.SLId);
                case EquipmentNotFoundException exp:
                    return string.Format(LocalizedStrings.GetEquipmentNotFoundText(), exp.EquipmentKey);
                case InvalidCrcException exp:
                    return LocalizedStrings.GetInvalidCrcText();
                case InvalidDataCrcException exp:
                    return LocalizedStrings.GetInvalidDataCrcText();
                case InvalidLengthException exp:
                    return LocalizedStrings.GetInvalidLengthText();
                case BO.Exceptions.InvalidOperationException exp:
                    return LocalizedStrings.GetInvalidOperationText();
                case InvalidSystemIdException exp:
                    return string.Format(LocalizedStrings.GetInvalidSystemIdText(), exp.CurrentSystemId, exp.SystemId);
                case NfcNotSupportedException exp:
                    return LocalizedStrings.GetNfcNotSupportedText();
                case SLIdException exp:
                    return string.Format(LocalizedStrings.GetSLIdMismatchText(), exp.currentSLId, exp.SLId);
            }

            return "unknown error";
        }

        void FinishIfShipmentCompleted(bool completed)
        {
            if (completed)
            {
                Finish();
            }
        }

        /// <summary>
        /// On success the provider removes the lock data that has now been transmitted from the
        /// shipment.
        /// </summary>
        void RemoveContainerFromDeliveryFileIfSuccess(bool success)
        {
            if (success)
            {
                shipmentProvider.DeleteLockData(ref shipment);
            }
        }

        /// <summary>
        /// On success the toast names the container by its Name, or by SLId when the name is empty.
        /// On failure a generic transmission error is shown. Both toasts stay for 10 seconds.
        /// </summary>
        void ShowTransmissionResult(bool success, LockData lockData)
        {
            if (success)
            {
                if (shipment != null && shipment.Containers != null && shipment.Containers.Any())
                {
                    Container container = shipment.Containers.ToList().Find(e => e.SLId == lockData.SLId);

                    DialogHelpers.ShowToast(MessageType.Success, string.Format(LocalizedStrings.GetContainerTransmittedText(), (string.IsNullOrEmpty(container.Name)) ? lockData.SLId.ToString() : container.Name), 10000);
                }
            }
            else
            {
                DialogHelpers.ShowToast(MessageType.Error, LocalizedStrings.GetTransmissionFailedText(), 10000);
            }
        }


            #endregion async functions
        #endregion communication routines

        #region helper methods

        /// <summary>
        /// The admin code is masked. The owner field entry shows the single field's length, or the
        /// list count when no single field is set.
        /// </summary>
        void LogIntentValues()
        {
            ApplicationLogger.LogInfo("Values of Intent:" + Environment.NewLine +
                                      $"command: {command}" + Environment.NewLine +
                                      $"lockData: {lockDataBytes?.Length}" + Environment.NewLine +
                                      $"ownerField: {ownerField?.Length ?? ownerFields?.Count}" + Environment.NewLine +
                                      $"seal: {seals?.Length}" + Environment.NewLine +
                                      $"transportId: {transactionId.ToString()}" + Environment.NewLine +
                                      $"eRPSystemId: {erpSystemId}" + Environment.NewLine +
                                      $"deviceKey: {deviceKey}" + Environment.NewLine +
                                      $"userKey: {userKey}" + Environment.NewLine +
                                      $"sharedField: {sharedField} " + Environment.NewLine +
                                      $"state: {lockState}" + Environment.NewLine +
                                      $"backgroundFile: {backgroundFile}" + Environment.NewLine +
                                      $"toolbarTitle: {toolbarTitle}" + Environment.NewLine +
                                      $"backgroundColor: {backgroundColor}" + Environment.NewLine +
                                      $"baseUrl: {baseUrl}" + Environment.NewLine +
                                      $"adminCode: {(adminCode == 0 ? "none" : "****")}");
        }

            /// <summary>
            /// Logs go to the app files folder at DEBUG level. A failure is logged and swallowed so
            /// that OnCreate can continue.
            /// </summary>
            void SetupLogger()
        {
            try
            {
                ApplicationLogger.LogFolder = FileSystem.GetAppFilesPath(AppInfo.PackageName);
                ApplicationLogger.LogPrefix = StringResolver.Decode(-1132516042);
                ApplicationLogger.Level = ApplicationLogger.LogLevel.DEBUG;

                ApplicationLogger.LogInfo("logger initialized");
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("logger could not be initialized (exiting)", ex);
            }
        }

        /// <summary>
        /// Single-lock mode takes its registration id and box id from the lock data. Shipment mode
        /// uses a fixed id and an empty box id. Errors are logged and startup continues, although
        /// later Communication calls rely on this initialization.
        /// </summary>
        void SetupCommunication()
        {
            try
            {
                uint regId = (shipment == null) ? GetSystemId() : 16646145;
                var boxId = (shipment == null) ? GetBoxId() : "";
                appFilesPath = FileSystem.GetAppFilesPath(AppInfo.PackageName);
                Communication.Init(new PrineVio.Registration.RegistrationModule(regId.ToString(), boxId, Build.Serial, appFilesPath, registrationKey));
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("communication with the server is not properly configured (continue)", ex);
            }
        }        
        #endregion helper methods
        #endregion private

    }
}
