/*
 * Drives a login screen that offers password login, biometric login and demo-account registration
 * behind a four-box disclaimer. Init fills the fields from stored settings; Login, BiometricLogin
 * or DoRegister then builds an authorization message and hands it to StartLogin. StartLogin passes
 * it to the service provider with three callbacks. The two server callbacks each set a flag under
 * _loggedInLock, and CheckIfProvidersLoggedIn closes the screen only once both are set. The
 * constructor enters exclusive mode and Init subscribes to app and password events; OnViewRemoved
 * undoes both. DemoMode, LoginState and _loginByBiometricAuthentication decide which page, slide
 * and error texts appear.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Content;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using ElteVex;
using ElteVex.Enums;
using EvroMex;
using EvroMex.MessagesSend;
using Welralin.CommonUi;
using Welralin.CommonUi.Views;
using Welralin.CommonUi.Controllers;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.BiometricAuthentication;
using Welralin.FenveTec.Logic;
using System.Text;
using Sitana.Framework.Ui.Controllers;
using System.Collections.Generic;

namespace Welralin.FenveTec.Controllers
{
	/// <summary>
	/// Fills in the hooks of the biometric login base class (Working, ShowPasswordPage,
	/// SetPasswordOrBiometricStartPage, BiometricLogin, ShowPasswordPageAndGoodTypeOfLogin,
	/// LoginState) so the shared biometric flow drives this screen's controls.
	/// </summary>
	public class LoginAndRegisterController:BiometricAuthenticationLoginControllerBase
	{
#region ControlNames

		/// <summary>
		/// Ids passed to Find to locate controls in the view; UUID is also used as a key into
		/// AuthorizationSettings in the constructor.
		/// </summary>
		private const string USERNAME							="UserName";
		private const string GROUP								="Group";
		private const string PASSWORD							="Password";
		private const string REMEMBER							="Remember";
		private const string PLAYTUTORIAL					="PlayTutorial";
		private const string DEMO									="Demo";
		private const string UUID									="Uuid";
		private const string SERVER								="Server";
		private const string CONTENTSLIDER				="ContentSlider";
		private const string FIRSTNAME						="FirstName";
		private const string LASTNAME							="LastName";
		private const string EMAIL								="Email";
		private const string MOBILE								="Mobile";
		private const string MOBILECOUNTRY				="MobileCountry";
		private const string WORKING							="Working";
		private const string DISCLAIMER_REMINDER1="DisclaimerReminder1";
		private const string DISCLAIMER_REMINDER2="DisclaimerReminder2";
		private const string DISCLAIMER_REMINDER3="DisclaimerReminder3";
		private const string DISCLAIMER_REMINDER4="DisclaimerReminder4";
		private const string DISCLAIMER_VIEW			="DisclaimerView";
		private const string DISCLAIMER_CHECKBOX1="DisclaimerCheckbox1";
		private const string DISCLAIMER_CHECKBOX2="DisclaimerCheckbox2";
		private const string DISCLAIMER_CHECKBOX3="DisclaimerCheckbox3";
		private const string DISCLAIMER_CHECKBOX4="DisclaimerCheckbox4";

		private const int PASSWORDLOGIN_ID					= 0;
		private const int AUTHENTICATION_ID					= 1;


		/// <summary>
		/// Values that the LoginState setter writes to PageSelectedIndex: 0 for password login, 1
		/// shared by biometric authentication and account registration.
		/// </summary>
		private const int LOGIN_PAGE_ID						= 0;
		private const int REGISTER_PAGE_ID					= 1;

#endregion ControlNames

		/// <summary>
		/// True only when the "dev" symbol is defined; it gates the activation code, prefilling the
		/// password and keeping the password in stored settings.
		/// </summary>
		public bool DeveloperRelease
		{
			get { return DefinedSymbols.HasSymbol("dev"); }
		}
		
		LoginControllerState _loginState							= LoginControllerState.PasswordLogin;
		/// <summary>
		/// Set by OnAgree and cleared by OnDisagree; while false, the disclaimer reminder images
		/// stay hidden whatever the checkbox state.
		/// </summary>
		bool _acceptAttempted													= false;
		/// <summary>
		/// True only for a login started by BiometricLogin. It chooses the biometric error texts,
		/// makes a failed attempt re-enter biometric authentication, and stops a successful login
		/// from storing the credentials again.
		/// </summary>
		private bool _loginByBiometricAuthentication	= false;
		
		/// <summary>
		/// Values bound to the view; writing one updates the bound control and raises ValueChanged,
		/// as DemoMode does for DemoMode_ValueChanged.
		/// </summary>
		public readonly SharedValue<bool> DemoMode							= new SharedValue<bool>();
		public readonly SharedValue<bool> DemoModeEnabled					= new SharedValue<bool>();
		public readonly SharedValue<bool> EnableLoginFields				= new SharedValue<bool>();
		public readonly SharedValue<bool> ShowDisclaimer					= new SharedValue<bool>();
		public readonly SharedValue<bool> Disclaimer1Checked			= new SharedValue<bool>();
		public readonly SharedValue<bool> Disclaimer2Checked			= new SharedValue<bool>();
		public readonly SharedValue<bool> Disclaimer3Checked			= new SharedValue<bool>();
		public readonly SharedValue<bool> Disclaimer4Checked			= new SharedValue<bool>();
		public readonly SharedValue<bool> FocusPasswordOnBack			= new SharedValue<bool>();
		public readonly SharedValue<int>  PageSelectedIndex				= new SharedValue<int>(LOGIN_PAGE_ID);

		public override LoginControllerState LoginState
		{ 
			get { return _loginState; }
			// Besides storing the state, moves the pages: PasswordLogin selects page 0 with the
			// question mark shown. AuthenticationLogin and RegisterAccount select page 1, with the
			// question mark hidden on Windows and Mac. Any other state leaves the page unchanged.
			set
			{
				_loginState = value;
				if(_loginState == LoginControllerState.PasswordLogin)
				{
					PageSelectedIndex.Value = LOGIN_PAGE_ID;
					QuestionMarkVisible.Value = true;
				}
				else if(_loginState == LoginControllerState.AuthenticationLogin || _loginState == LoginControllerState.RegisterAccount)
				{
					PageSelectedIndex.Value = REGISTER_PAGE_ID;
					QuestionMarkVisible.Value = TargetPlatform != TargetPlatform.Windows && TargetPlatform != TargetPlatform.Mac;
				}
			}
		}
		
		/// <summary>
		/// Guards _providerStatus, which collects every status line ShowProviderStatus has been
		/// given.
		/// </summary>
		readonly object _statusLock										= new object();
		private readonly StringBuilder _providerStatus = new StringBuilder();
		
		/// <summary>
		/// Readonly, so it can be set only in the constructor; outside developer builds it stays
		/// empty.
		/// </summary>
		public readonly string ActivationCode							= string.Empty;
		public string DisclaimerText;
		
		readonly object _loggedInLock										= new object();
		/// <summary>
		/// Default mobile prefix. It is used when settings hold no country or the view has no
		/// country box, and ValidateRegister accepts it without the set lookup.
		/// </summary>
		readonly string _countryCodePL									= "+48";
		/// <summary>
		/// Accepted dialling codes, kept without a leading "+"; ValidateRegister strips one "+"
		/// before the lookup, so "+1-242" and "1-242" both match the entry "1-242".
		/// </summary>
		static readonly HashSet<string> _countryCodeSet						= new HashSet<string>()
		{
			"1",
			"1-242",
			"1-246",
			"1-264",
			"1-268",
			"1-284",
			"1-340",
			"1-345",
			"1-441",
			"1-473",
			"1-649",
			"1-664",
			"1-670",
			"1-671",
			"1-684",
			"1-721",
			"1-758",
			"1-767",
			"1-784",
			"1-787",
			"1-809",
			"1-829",
			"1-849",
			"1-868",
			"1-869",
			"1-876",
			"1-939",
			"20",
			"211",
			"212",
			"213",
			"216",
			"218",
			"220",
			"221",
			"222",
			"223",
			"224",
			"225",
			"226",
			"227",
			"228",
			"229",
			"230",
			"231",
			"232",
			"233",
			"234",
			"235",
			"236",
			"237",
			"238",
			"239",
			"240",
			"241",
			"242",
			"243",
			"244",
			"245",
			"246",
			"248",
			"249",
			"250",
			"251",
			"252",
			"253",
			"254",
			"255",
			"256",
			"257",
			"258",
			"260",
			"261",
			"262",
			"263",
			"264",
			"265",
			"266",
			"267",
			"268",
			"269",
			"27",
			"290",
			"291",
			"297",
			"298",
			"299",
			"30",
			"31",
			"32",
			"33",
			"34",
			"350",
			"351",
			"352",
			"353",
			"354",
			"355",
			"356",
			"357",
			"358",
			"359",
			"36",
			"370",
			"371",
			"372",
			"373",
			"374",
			"375",
			"376",
			"377",
			"378",
			"379",
			"380",
			"381",
			"382",
			"383",
			"385",
			"386",
			"387",
			"389",
			"39",
			"40",
			"41",
			"420",
			"421",
			"423",
			"43",
			"44",
			"44-1481",
			"44-1534",
			"44-1624",
			"45",
			"46",
			"47",
			"48",
			"49",
			"500",
			"501",
			"502",
			"503",
			"504",
			"505",
			"506",
			"507",
			"508",
			"509",
			"51",
			"52",
			"53",
			"54",
			"55",
			"56",
			"57",
			"58",
			"590",
			"591",
			"592",
			"593",
			"595",
			"597",
			"598",
			"599",
			"60",
			"61",
			"62",
			"63",
			"64",
			"65",
			"66",
			"670",
			"672",
			"673",
			"674",
			"675",
			"676",
			"677",
			"678",
			"679",
			"680",
			"681",
			"682",
			"683",
			"685",
			"686",
			"687",
			"688",
			"689",
			"690",
			"691",
			"692",
			"7",
			"81",
			"82",
			"84",
			"850",
			"852",
			"853",
			"855",
			"856",
			"86",
			"880",
			"886",
			"90",
			"91",
			"92",
			"93",
			"94",
			"95",
			"960",
			"961",
			"962",
			"963",
			"964",
			"965",
			"966",
			"967",
			"968",
			"970",
			"971",
			"972",
			"973",
			"974",
			"975",
			"976",
			"977",
			"98",
			"992",
			"993",
			"994",
			"995",
			"996",
			"998"
		};
		/// <summary>
		/// Shows the chosen server in the view and is kept equal to the server in
		/// AuthorizationSettingsNorsavan by the constructor and OnServer.
		/// </summary>
		public readonly SharedString CurrentServer = new SharedString();
		/// <summary>
		/// One flag per server callback. StartLogin clears both, each callback sets its own, and
		/// CheckIfProvidersLoggedIn finishes the login only when both are true. All access goes
		/// through _loggedInLock.
		/// </summary>
		private bool _rsqlLoggedIn;
		private bool _wasLoggedIn;
		
		public LoginAndRegisterController()
		{
			if (DeveloperRelease)
			{
				ActivationCode = Services.Get<AuthorizationSettings>()[UUID];
			}
			// Paired with LeaveExclusiveMode in OnViewRemoved.
			MainController.Current.EnterExclusiveMode();

			using (Stream fs = ContentLoader.Current.Open("[BRAND]/Text/DisclaimerText.txt"))
			{
				StreamReader sr = new StreamReader(fs);
				// Dropping "\r" leaves "\n" as the only line break in the disclaimer text,
				// whatever line endings the file uses.
				DisclaimerText = sr.ReadToEnd().Replace("\r","");
			}

			DemoModeEnabled.Value	= true;
			// Set before the handler is attached, so this first value triggers no slide change.
			EnableLoginFields.Value	= !DemoMode.Value;

			DemoMode.ValueChanged			+= DemoMode_ValueChanged;
			CurrentServer.StringValue =	Services.Get<AuthorizationSettingsNorsavan>().Server;

			// The green biometric icons replace the base class defaults only when no theme is
			// configured.
			if(string.IsNullOrEmpty(Services.Get<NorsavanBehavior>().Theme))
			{
				AuthenticationTouchIDIcon = ContentLoader.Current.Load<Texture2D>("Ui/Login/Finger-green");
				AuthenticationFaceIDIcon = ContentLoader.Current.Load<Texture2D>("Ui/Login/FaceID-green");
			}
		}
		/// <summary>
		/// Undoes what the constructor and Init set up: the password-change handler, the app
		/// activation handlers, the login-screen flag and exclusive mode. For ordinary C# events,
		/// removing a handler that was never added does nothing.
		/// </summary>
		public void OnViewRemoved()
		{

			((UiButton)Find<UiEditBox>(PASSWORD)).Text.ValueChanged -= WhatTypeOfLoginToDisplay;
			AppMain.Current.AppActivated	-= Current_AppActivated;
			AppMain.Current.AppDeactivated	-= Current_AppDeactivated;
			MainController.Current.IsOpenedLoginScreen.Value = false;
			MainController.Current.LeaveExclusiveMode();

		}
		/// <summary>
		/// Ignores its argument and always returns the code read at construction.
		/// </summary>
		public string OnActivationCode(string text)
		{
			return ActivationCode;
		}
		
		/// <summary>
		/// Popup callback; the id must be the option text passed in ChooseServer, because it is
		/// cast to string and stored in both the shared display value and the settings.
		/// </summary>
		private void OnServer(object id)
		{
			CurrentServer.StringValue	= (string)id;
			Services.Get<AuthorizationSettingsNorsavan>().Server	= (string)id;
		}

		/// <summary>
		/// Offers a fixed list of four host names; OnServer receives the one picked.
		/// </summary>
		public void ChooseServer(UiView sender)
		{
			var options = new List<ChoosePopupController.Item>();
			options.Add(new ChoosePopupController.DefaultItem("api.broker.example"));
			options.Add(new ChoosePopupController.DefaultItem("test.api.broker.example"));
			options.Add(new ChoosePopupController.DefaultItem("akcept.api.broker.example"));
			options.Add(new ChoosePopupController.DefaultItem("preprod.api.broker.example"));

			ChooseOption.ShowPopup(options, sender, OnServer);
		}

		/// <summary>
		/// Runs on every DemoMode change. With demo on but settings.CanRunDemo false, slide 1 is
		/// chosen so the registration data can be entered. Otherwise slide 0 is shown and the login
		/// type is refreshed. For example, demoMode true and CanRunDemo false selects 1, while
		/// demoMode false selects 0.
		/// </summary>
		void DemoMode_ValueChanged(bool demoMode)
		{
			EnableLoginFields.Value = !demoMode;
			
			AuthorizationSettingsNorsavan settings = Services.Get<AuthorizationSettingsNorsavan>();

			if (demoMode && !settings.CanRunDemo)
			{
				Find<UiContentSlider>(CONTENTSLIDER).SelectedIndex = 1;
			}
			else
			{
				Find<UiContentSlider>(CONTENTSLIDER).SelectedIndex = 0;
				WhatTypeOfLoginToDisplay();
			}
		}

		/// <summary>
		/// Must run after the view exists because it looks controls up with Find. The password
		/// handler is attached last, so the prefilled password does not trigger
		/// WhatTypeOfLoginToDisplay early; it is called once explicitly instead.
		/// </summary>
		public void Init()
		{
			AppMain.Current.AppActivated += Current_AppActivated;
			AppMain.Current.AppDeactivated += Current_AppDeactivated;
			MainController.Current.IsOpenedLoginScreen.Value = true;

			AuthorizationSettingsNorsavan settings = Services.Get<AuthorizationSettingsNorsavan>();
			UiEditBox edit;

			((UiButton)Find<UiEditBox>(USERNAME)).Text.StringValue	= settings.UserName;

			if (DeveloperRelease)
			{
				((UiButton)Find<UiEditBox>(PASSWORD)).Text.StringValue	= settings.Password;
			}
			
			Find<UiCheckBox>(REMEMBER).Checked.Value				= settings.Remember;
			((UiButton)Find<UiEditBox>(FIRSTNAME)).Text.StringValue	= settings.FirstName;
			((UiButton)Find<UiEditBox>(LASTNAME)).Text.StringValue	= settings.LastName;
			((UiButton)Find<UiEditBox>(EMAIL)).Text.StringValue		= settings.Email;
			((UiButton)Find<UiEditBox>(MOBILE)).Text.StringValue	= settings.Mobile;
			edit									= Find<UiEditBox>(MOBILECOUNTRY);

			// An empty stored country falls back to "+48" on the settings object, but it is not
			// serialized here; it is saved only if a later login or registration serializes the
			// settings.
			if(settings.MobileCountry == "")
			{
				settings.MobileCountry = _countryCodePL;
			}

			// The Touch and Face ID grid stays visible only when the provider reports Android or
			// Apple; every other platform hides it.
			switch (((RSQLClient.RSQLProvider)ElteVex.Provider.ProvidersManager.Instance.Get(ElteVex.Provider.AvailableProviders.ProviderCode.RSQL)).TargetPlatform)
			{
				case TargetPlatform.Android:
				case TargetPlatform.Apple:
					break;

				default:
				{
					TouchFaceIDGridVisible.Value = false;
					break;
				}
			}

			if (edit != null)
			{
				((UiButton)edit).Text.StringValue = settings.MobileCountry;
			}

			// Demo is restored only when it was stored and the stored data still allows it;
			// setting DemoMode raises DemoMode_ValueChanged, which picks the slide.
			if (settings.CanRunDemo && settings.Demo)
			{
				DemoMode.Value = true;
			}
			
			NomServiceProvider nomServices = Services.Get<NomServiceProvider>();

			// For Face ID, automatic start requires that the user did not disconnect on purpose
			// and that the startup option is on; any other biometric type always passes true.
			InitBiometricAuthentication(BiometricType == BiometricAuthenticationType.FaceID ? !nomServices.IntendedDisconnected && settings.AutomaticFaceIDStartOnAppStartup : true);

			WhatTypeOfLoginToDisplay();
			((UiButton)Find<UiEditBox>(PASSWORD)).Text.ValueChanged +=WhatTypeOfLoginToDisplay;
		}

		/// <summary>
		/// Deferred through UiTask so focusing happens on the UI task rather than inside the
		/// caller's event handling.
		/// </summary>
		public void Focus(string id)
		{
			UiTask.BeginInvoke(()=>
			{
				Find<UiEditBox>(id).Focus();
			});
		}

		/// <summary>
		/// In demo mode ValidateLogin returns empty, so the registration fields are validated
		/// instead of user name and password. The first non-empty error is shown and nothing is
		/// saved.
		/// </summary>
		public void Login()
		{
			AuthorizationSettingsNorsavan settings	= Services.Get<AuthorizationSettingsNorsavan>();
			string error						= ValidateLogin();

			if (error.Length > 0)
			{
				MessageBox.Message(error, ":orderError_Title");
				
				return;
			}
			
			if (DemoMode.Value)
			{
				error = ValidateRegister();
			
				if (error.Length > 0)
				{
					MessageBox.Message(error, ":orderError_Title");
					
					return;
				}
			}
			
			// Settings are saved before the message is built, because GenerateAuthorizationData
			// reads the demo fields back from settings.
			SerializeCurrentLoginSettings(settings, out var userName, out var password);
			Working(true);

			var tallelioAutorization = GenerateAuthorizationData(settings, userName, password);

			// Marks this as a password login so failures use the password-login texts and success
			// may store credentials for biometrics.
			_loginByBiometricAuthentication					= false;
			Services.Get<NorsavanServiceProvider>().IntendedDisconnected		= false;
			StartLogin(tallelioAutorization);
		}

		/// <summary>
		/// Every text is read with its whitespace removed. The password is kept in settings only in
		/// developer builds and stored as null otherwise, while the trimmed user name and password
		/// still go back to the caller through the out parameters.
		/// </summary>
		void SerializeCurrentLoginSettings(AuthorizationSettingsNorsavan settings, out string userName, out string password)
		{
			userName							= GetTextFromControlWithoutWhiteSpace(USERNAME);
			password							= GetTextFromControlWithoutWhiteSpace(PASSWORD);
			string firstName					= GetTextFromControlWithoutWhiteSpace(FIRSTNAME);
			string lastName						= GetTextFromControlWithoutWhiteSpace(LASTNAME);
			string email						= GetTextFromControlWithoutWhiteSpace(EMAIL);
			string mobile						= GetTextFromControlWithoutWhiteSpace(MOBILE);
			// Without the country box the stored country code stays.
			string mobileCountry				= Find<UiEditBoxEx>(MOBILECOUNTRY)?.Text.StringValue ?? settings.MobileCountry;
			bool remember						= Find<UiCheckBox>(REMEMBER).Checked.Value;

			settings.Demo						= DemoMode.Value;
			settings.FirstName					= firstName;
			settings.LastName					= lastName;
			settings.Email						= email;
			settings.Mobile						= mobile;
			settings.MobileCountry				= mobileCountry;
			settings.UserName					= userName;
			settings.Password					= DeveloperRelease ? password : null;
			settings.Remember					= remember;
			
			settings.Serialize();
		}
		
		/// <summary>
		/// Demo mode sends a demo registration built from the just-saved settings; otherwise a
		/// plain Logon is built from the user name and password. The phone is the country prefix
		/// joined to the number, e.g. "+48" and "123456789" give "+48123456789".
		/// </summary>
		EvroMex.MessagesSend.AuthorizationBase GenerateAuthorizationData(AuthorizationSettingsNorsavan settings, string userName, string password)
		{
			EvroMex.MessagesSend.AuthorizationBase tallelioAuthorization;
			if(DemoMode.Value)
			{
				tallelioAuthorization = new DemoLogon(){DemoRegisration = new DemoRegistration()
				{
					FirstName		= settings.FirstName,
					LastName		= settings.LastName,
					Email			= settings.Email,
					MobilePhone		= settings.MobileCountry+settings.Mobile,
					DefaultCstmApplVerId = Platform.CurrentVersion
				}};
			}
			else
			{
				tallelioAuthorization = new Logon(userName,password){DefaultCstmApplVerId = Platform.CurrentVersion};
			}

			return tallelioAuthorization;
		}
		
		/// <summary>
		/// Only validates and opens the disclaimer; the request itself is sent by DoRegister after
		/// OnAgree finds all four boxes checked.
		/// </summary>
		public void Register()
		{
			string error		= ValidateRegister();

			if(error.Length>0)
			{
				MessageBox.Message(error, ":orderError_Title");
				return;
			}

			ShowDisclaimer.Value = true;
		}
		/// <summary>
		/// Checkbox handler: the reminder is visible only after an accept attempt and while its box
		/// is unchecked. With _acceptAttempted false it is hidden either way. The three handlers
		/// below follow the same rule for boxes 2 to 4.
		/// </summary>
		public void OnDisclaimer1()
		{
			UiImage object1		= Find<UiImage>(DISCLAIMER_REMINDER1);

			if (object1 != null)
			{
				object1.Visible = _acceptAttempted ? !Disclaimer1Checked.Value : false;
			}
		}

		public void OnDisclaimer2()
		{
			UiImage object2		= Find<UiImage>(DISCLAIMER_REMINDER2);

			if(object2 != null)
			{
				object2.Visible	= _acceptAttempted ? !Disclaimer2Checked.Value : false;
			}
		}

		public void OnDisclaimer3()
		{
			UiImage object3		= Find<UiImage>(DISCLAIMER_REMINDER3);
			
			if(object3 != null)
			{
				object3.Visible	= _acceptAttempted ? !Disclaimer3Checked.Value : false;
			}
		}

		public void OnDisclaimer4()
		{
			UiImage object4		= Find<UiImage>(DISCLAIMER_REMINDER4);
			
			if(object4 != null)
			{
				object4.Visible	= _acceptAttempted ? !Disclaimer4Checked.Value : false;
			}
		}
		
		/// <summary>
		/// Shows the reminder of every unchecked box but scrolls only to the first one, since found
		/// blocks later scrolls. With boxes 2 and 4 unchecked, both reminders appear and the view
		/// scrolls to checkbox 2. Without the scroll view nothing changes.
		/// </summary>
		public void VerifyDisclaimer()
		{
			UiScrollView scroll	= Find<UiScrollView>(DISCLAIMER_VIEW);

			if(scroll == null)
			{
				return;
			}
			
			bool found			= false;

			if(!Disclaimer1Checked.Value)
			{
				UiImage object1	= Find<UiImage>(DISCLAIMER_REMINDER1);

				if(object1 != null)
				{
					object1.Visible	= true;
				}

				UiView checkbox	= Find(DISCLAIMER_CHECKBOX1);

				if(checkbox != null)
				{
					scroll.ScrollToChild(checkbox, true);
				}

				found = true;
			}

			if(!Disclaimer2Checked.Value)
			{
				UiImage object2	= Find<UiImage>(DISCLAIMER_REMINDER2);

				if(object2 != null)
				{
					object2.Visible	= true;
				}

				if(!found)
				{
					UiView checkbox	= Find(DISCLAIMER_CHECKBOX2);

					if(checkbox != null)
					{
						scroll.ScrollToChild(checkbox, true);
					}

					found			= true;
				}
			}
			
			if(!Disclaimer3Checked.Value)
			{
				UiImage object3	= Find<UiImage>(DISCLAIMER_REMINDER3);

				if(object3 != null)
				{
					object3.Visible	= true;
				}

				if(!found)
				{
					UiView checkbox	= Find(DISCLAIMER_CHECKBOX3);

					if(checkbox != null)
					{
						scroll.ScrollToChild(checkbox, true);
					}

					found			= true;
				}
			}

			if(!Disclaimer4Checked.Value)
			{
				UiImage object4	= Find<UiImage>(DISCLAIMER_REMINDER4);
				
				if(object4 != null)
				{
					object4.Visible	= true;
				}
				
				if(!found)
				{
					UiView checkbox		= Find(DISCLAIMER_CHECKBOX4);
					
					if(checkbox != null)
					{
						scroll.ScrollToChild(checkbox, true);
					}
				}
			}
		}
		
		public void OnAgree()
		{
			// Set before the check, so later checkbox toggles update the reminders through
			// OnDisclaimer1 to 4.
			_acceptAttempted	= true;
			// The non-short-circuit "|" evaluates all four values; the result equals that of "||".
			if(!Disclaimer1Checked.Value | 
			   !Disclaimer2Checked.Value | 
			   !Disclaimer3Checked.Value | 
			   !Disclaimer4Checked.Value)
			{
				VerifyDisclaimer();
				return;
			}
			ShowDisclaimer.Value = false;
			DoRegister();
		}

		/// <summary>
		/// Clears the accept flag before the OnDisclaimer calls so they hide every reminder.
		/// Turning demo off then raises DemoMode_ValueChanged, which returns to slide 0.
		/// </summary>
		public void OnDisagree()
		{
			_acceptAttempted	= false;
			OnDisclaimer1();
			OnDisclaimer2();
			OnDisclaimer3();
			OnDisclaimer4();
			ShowDisclaimer.Value = false;
			DemoMode.Value = false;
		}

		/// <summary>
		/// Finds the control on the calling thread but queues the visibility change to the UI task,
		/// so callbacks can call this from other threads. A missing control is ignored.
		/// </summary>
		protected override void Working(bool show)
		{
			UiView workObj	= Find(WORKING);

			UiTask.BeginInvoke(()=>
			{
				if(workObj!=null)
				{
					workObj.Visible	= show;
				}
			});
		}

		/// <summary>
		/// Emptying the password also raises the subscribed handler; with biometrics enabled and
		/// demo off, an empty password switches to the biometric option.
		/// </summary>
		protected override void ShowPasswordPageAndGoodTypeOfLogin()
		{
			((UiButton)Find<UiEditBox>(PASSWORD)).Text.StringValue = string.Empty;
			WhatTypeOfLoginToDisplay();
			ShowPasswordPage(true);
		}
		
		/// <summary>
		/// Demo mode only switches the page. Otherwise focus is applied after 0.2 s, and the flag
		/// is read at that moment, so a later call with false cancels the focus an earlier call
		/// asked for.
		/// </summary>
		protected override void ShowPasswordPage(bool FocusPasswordOrLogin)
		{
			LoginState = LoginControllerState.PasswordLogin;

			if (DemoMode.Value)
			{
				return;
			}
			
			FocusPasswordOnBack.Value = FocusPasswordOrLogin;
			
			Singleton<DelayedActionInvoker>.Instance.AddAction(0.2f, x => 
			{
				if (FocusPasswordOnBack.Value)
				{
					Find<UiEditBox>(PASSWORD).Focus();
				}
			});
		}

		/// <summary>
		/// With Face ID, an intended disconnect or disabled automatic start always lands on the
		/// password page; in every other case the base class decides.
		/// </summary>
		protected override void SetPasswordOrBiometricStartPage()
		{
			var authSetings = Services.Get<AuthorizationSettingsNorsavan>();
			var serviceProvider = Services.Get<NomServiceProvider>();

			if (BiometricType == BiometricAuthenticationType.FaceID)
			{
				if (serviceProvider.IntendedDisconnected || !authSetings.AutomaticFaceIDStartOnAppStartup)
				{
					LoginState = LoginControllerState.PasswordLogin;

					return;
				}
			}

			base.SetPasswordOrBiometricStartPage();
		}

		/// <summary>
		/// Continues only when the biometric helper reports success. The stored login data replaces
		/// the settings; a missing record becomes an empty data object, so every field is cleared
		/// and CanRunDemo turns false. The password is never kept.
		/// </summary>
		protected override async Task BiometricLogin()
		{
			Working(true);

			IBiometricAuthenticationHelper authentication = Services.Get<IBiometricAuthenticationHelper>();
			
			if (authentication.ReturnState == Welralin.CommonUi.BiometricAuthentication.BiometricAuthenticationStatus.Succeed)
			{
				var NorsavanSettings = Services.Get<AuthorizationSettingsNorsavan>();

				IBiometricPasswordManager manager = Services.Get<IBiometricPasswordManager>();
				
				BosLoginDataManager loginDataManager = Services.Get<BosLoginDataManager>();

				var loadProp = loginDataManager.GetData(await manager.LoadAsync());

				loadProp = loadProp ?? new BosLoginDataManager();

				NorsavanSettings.Demo =										loadProp.DemoUser;
				NorsavanSettings.FirstName =									loadProp.FirstName;
				NorsavanSettings.LastName =									loadProp.LastName;
				NorsavanSettings.Email =										loadProp.Email;
				NorsavanSettings.Mobile =									loadProp.Mobile;
				NorsavanSettings.MobileCountry =								loadProp.MobileCode;
				NorsavanSettings.UserName =									loadProp.Login;
				NorsavanSettings.Password =									null;
				NorsavanSettings.CanRunDemo =								GetCanRunDemo(loadProp);
				NorsavanSettings.Serialize();

				EvroMex.MessagesSend.AuthorizationBase tallelioAutorization;

				if (NorsavanSettings.Demo)
				{
					tallelioAutorization = new DemoLogon() {DemoRegisration = new DemoRegistration()
					{
						FirstName				= NorsavanSettings.FirstName,
						LastName				= NorsavanSettings.LastName,
						Email					= NorsavanSettings.Email,
						MobilePhone				= NorsavanSettings.MobileCountry + NorsavanSettings.Mobile,
						DefaultCstmApplVerId	= Platform.CurrentVersion
				}};
			}
			else
			{
					// Sends the stored hash instead of a password; null login or hash are sent as
					// empty strings.
					tallelioAutorization = new Logon() { User = loadProp.Login ?? "", HashData = loadProp.HashData ?? "", AuthenticationType = authentication.Type, DefaultCstmApplVerId = Platform.CurrentVersion };
				}
			
				_loginByBiometricAuthentication = true;

				// Closes any message box still open before the login starts.
				MessageBox.Close();
				Services.Get<NorsavanServiceProvider>().IntendedDisconnected = false;

				StartLogin(tallelioAutorization);
			}
		}

		/// <summary>
		/// Demo can run only when all five registration fields are non-empty; for example, data
		/// without MobileCode gives false.
		/// </summary>
		bool GetCanRunDemo(BosLoginDataManager loadProp)
		{
			return !string.IsNullOrEmpty(loadProp.FirstName) &&
				!string.IsNullOrEmpty(loadProp.LastName) &&
				!string.IsNullOrEmpty(loadProp.Email) &&
				!string.IsNullOrEmpty(loadProp.Mobile) &&
				!string.IsNullOrEmpty(loadProp.MobileCode);
		}

		private void Current_AppActivated()
		{
			ResumeAuthenticationAfterWakeUp();
		}

		/// <summary>
		/// Only on Android and Apple, a biometric prompt still running when the app goes to the
		/// background is cancelled and its message box closed.
		/// </summary>
		private void Current_AppDeactivated()
		{
			if (TargetPlatform == TargetPlatform.Android || TargetPlatform == TargetPlatform.Apple)
			{
				IBiometricAuthenticationHelper authentication = Services.Get<IBiometricAuthenticationHelper>();

				if (authentication != null && authentication.InProgress)
				{
					authentication.CancelAuthentication(BiometricCancelReasone.AppDeactivated);
					MessageBox.Close();
				}
			}
		}

		/// <summary>
		/// Password entry is shown when biometrics are disabled, demo is on, or a password has been
		/// typed. The biometric option is shown only when biometrics are enabled, demo is off and
		/// the password box is empty.
		/// </summary>
		void WhatTypeOfLoginToDisplay()
		{
			if (!BiometricAuthenticationEnabled.Value || DemoMode.Value)
			{
				PasswordAuthenticationVisible.Value = true;
				BiometricAuthenticationVisible.Value = false;

				return;
			}

			if (!string.IsNullOrEmpty(((UiButton)Find<UiEditBox>(PASSWORD)).Text.StringValue))
			{
				PasswordAuthenticationVisible.Value = true;
				BiometricAuthenticationVisible.Value = false;
			}
			else
			{
				PasswordAuthenticationVisible.Value = false;
				BiometricAuthenticationVisible.Value = true;
			}
		}
		
		/// <summary>
		/// Reads the form again rather than the settings. It forces settings.Demo to true and saves
		/// the data before the request is sent. Every consent is sent as accepted because OnAgree
		/// calls this only after all four boxes are checked; "&amp;nbsp;" in the texts becomes a
		/// plain space.
		/// </summary>
		void DoRegister()
		{
			AuthorizationSettingsNorsavan settings	= Services.Get<AuthorizationSettingsNorsavan>();

			string firstName					= GetTextFromControlWithoutWhiteSpace(FIRSTNAME);
			string lastName						= GetTextFromControlWithoutWhiteSpace(LASTNAME);
			string email						= GetTextFromControlWithoutWhiteSpace(EMAIL);
			string mobile						= GetTextFromControlWithoutWhiteSpace(MOBILE);
			// Falls back to "+48" when the view has no country box, as
			// SerializeCurrentLoginSettings and ValidateRegister do.
			string multiplier					= _countryCodePL;

			UiEditBoxEx object1					= Find<UiEditBoxEx>(MOBILECOUNTRY);

			if(object1 != null)
			{
				multiplier						= object1.Text.StringValue;
			}


			settings.Demo						= true;
			settings.FirstName					= firstName;
			settings.LastName					= lastName;
			settings.Email						= email;
			settings.Mobile						= mobile;
			settings.MobileCountry				= multiplier;

			settings.Serialize();
			
			Working(true);
			
			EvroMex.MessagesSend.AuthorizationBase tallelioAutorization = 
				new DemoLogon(){DemoRegisration = new DemoRegistration()
				{
					FirstName = firstName,
					LastName = lastName,
					Email = email,
					MobilePhone = multiplier+mobile,
					Consents = new System.Collections.Generic.List<Tuple<string, bool>>()
					{
						new Tuple<string, bool>(AppDictionary.Instance[":DisclaimerCheck1"].Replace("&nbsp;"," "),true),
						new Tuple<string, bool>(AppDictionary.Instance[":DisclaimerCheck2"].Replace("&nbsp;"," "),true),
						new Tuple<string, bool>(AppDictionary.Instance[":DisclaimerCheck3"].Replace("&nbsp;"," "),true),
						new Tuple<string, bool>(AppDictionary.Instance[":DisclaimerCheck4"].Replace("&nbsp;"," "),true),
					},
					DefaultCstmApplVerId = Platform.CurrentVersion
				}};

			_loginByBiometricAuthentication					= false;
			
			StartLogin(tallelioAutorization);
		}
		
		/// <summary>
		/// The flags are cleared before the new login starts, so a flag left from an earlier
		/// attempt cannot complete this one.
		/// </summary>
		void StartLogin(EvroMex.MessagesSend.AuthorizationBase tallelioAutorization)
		{
			lock (_loggedInLock)
			{
				_rsqlLoggedIn			= false;
				_wasLoggedIn			= false;
			}

			Services.Get<NorsavanServiceProvider>().Login(tallelioAutorization, OnFinishedTallelioLogging, OnFinishedRsqlLogging, OnFinishedWasLogin);
		}
		
		/// <summary>
		/// LOGGED_IN returns at once and leaves the progress indicator up, since the two server
		/// callbacks finish the login. Any status not listed only hides progress, without a
		/// message.
		/// </summary>
		void OnFinishedTallelioLogging(NorsavanServiceProvider.TallelioStatus status)
		{
			string message	= null;
			string caption	= null;

			switch(status.Status)
			{
				case TallelioClientStatus.CONNECTION_LOST:
				{
					message = ":connectionError_Text";
					caption = ":connectionError_Title";

					break;
				}

				case TallelioClientStatus.LOGON_REJECT:
				{
					message = ":logonError_Text";
					caption = ":logonError_Title";

					break;
				}

				case TallelioClientStatus.DEMO_REGISTRATION_REJECT:
				{
					message = ":registerError_Text";
					caption = ":registerError_Title";

					break;
				}

				case TallelioClientStatus.LOGGED_IN:
				{
					return;
				}
			}

			if (message != null)
			{
				MessageBox.Message(message, caption);
				// False leaves focus where it is when the password page returns after an error.
				ShowPasswordPage(false);
			}

			Working(false);
		}

		/// <summary>
		/// The incoming message is replaced only for UnautorizedAccess; statuses not listed are
		/// ignored. Each error case hides progress and logs the provider out through
		/// HideProgressAndShowRsqlError.
		/// </summary>
		void OnFinishedRsqlLogging(ElteVex.Enums.MainServerStatus status, string message)
		{
			switch(status)
			{
				case MainServerStatus.UnautorizedAccess:
				{
					message = _loginByBiometricAuthentication ? ":BiometricErrorFailLoginOrOutOfDateUserData" : ":staticaAuthorizationFailedText";

					if (_loginByBiometricAuthentication)
					{
						ShowPasswordPage(false);
					}
					
					HideProgressAndShowRsqlError(message, ":staticaAuthorizationFailedTile");
					
					break;
				}

				case MainServerStatus.DesiredStateOnline:
				{
					lock(_loggedInLock)
					{
						_rsqlLoggedIn = true;
					}
					
					// Completes the login only if the other callback already set its flag.
					CheckIfProvidersLoggedIn();

					break;
				}

				case MainServerStatus.Down:
				{
					HideProgressAndShowRsqlError(":connectionError_Text", ":connectionError_Title");
					
					break;
				}

				case MainServerStatus.LoggedOut:
				{
					HideProgressAndShowRsqlError(":staticaLogOffText", ":staticaLogOffTile");
					
					break;
				}
			}
		}

		/// <summary>
		/// Logs out the whole provider, so a failure on one server also ends the session on the
		/// other. A failed biometric attempt then re-enters biometric authentication.
		/// </summary>
		private void HideProgressAndShowRsqlError(string message, string caption)
		{
			Working(false);
			Services.Get<NorsavanServiceProvider>().Logout();

			if (message != null)
			{
				MessageBox.Message(message, caption);
			}

			if (BiometricAuthenticationEnabled.Value && _loginByBiometricAuthentication)
			{
				EnterAuthentication();
			}
		}

		/// <summary>
		/// RequiredPasswordChange counts as success just like DesiredStateOnline. Any other status,
		/// including those not listed, shows a message if one is set, hides progress and logs the
		/// provider out. Unlisted statuses keep the incoming message with an empty caption.
		/// </summary>
		void OnFinishedWasLogin(ElteVex.Enums.MainServerStatus status, string message)
		{
			string caption	= string.Empty;
			switch(status)
			{
				case MainServerStatus.RequiredPasswordChange:
				{
					lock(_loggedInLock)
					{
						_wasLoggedIn = true;
					}
					CheckIfProvidersLoggedIn();
					return;
				}

				case (MainServerStatus.DesiredStateOnline):
				{
					lock(_loggedInLock)
					{
						_wasLoggedIn = true;
					}
					CheckIfProvidersLoggedIn();
					return;
				}

				case MainServerStatus.UnautorizedAccess:
				{
					message = ":staticaAuthorizationFailedText";
					caption = ":staticaAuthorizationFailedTile";

					if (_loginByBiometricAuthentication)
					{
						// Here the biometric text is looked up in the dictionary, while the other
						// cases pass keys starting with ":".
						message = AppDictionary.Instance[":BiometricErrorFailLoginOrOutOfDateUserData"];
						ShowPasswordPage(false);
					}
					
					break;
				}

				case MainServerStatus.Down:
				{
					message = ":connectionError_Text";
					caption = ":connectionError_Title";
					break;
				}

				case MainServerStatus.LoggedOut:
				{
					message = ":staticaLogOffText";
					caption = ":staticaLogOffTile";
					break;
				}
			}

			if (message != null)
			{
				MessageBox.Message(message, caption);
			}

			Working(false);

			Services.Get<NorsavanServiceProvider>().Logout();
		}

		/// <summary>
		/// The lock covers only the flag check. The user name and password are read before Close
		/// and ClearAllData. They are stored for biometric login only after a password login with
		/// biometrics enabled and demo off.
		/// </summary>
		void CheckIfProvidersLoggedIn()
		{
			lock(_loggedInLock)
			{
				if (!_rsqlLoggedIn || !_wasLoggedIn)
				{
					return;
				}
			}

			string login										= ((UiButton)Find<UiEditBox>(USERNAME)).Text.StringValue;
			string password										= ((UiButton)Find<UiEditBox>(PASSWORD)).Text.StringValue;
			MainController.Current.ClearAllData();
			Close();

			if (!_loginByBiometricAuthentication && BiometricAuthenticationEnabled.Value && !DemoMode.Value)
			{
				var loginData									= new LoginDataBase();
				loginData.DemoUser								= false;
				loginData.Login									= login;
				loginData.Password								= password;
				
				UpdateAuthenticationData(loginData);
			}

			ShowImportantComunicationsAfterLogon();
		}

		/// <summary>
		/// Displays Cboe industry information and asks about Biometric Activation
		/// </summary>
		private void ShowImportantComunicationsAfterLogon()
		{
			// The industry information comes first; the biometric question is asked only when that
			// information was not shown this time.
			if (CboeImportantComunications())
			{
				return;
			}
			BiometricActivationQuestion();
		}

		/// <summary>
		/// Method displays TALLELIO Fix session statuses
		/// </summary>
		/// <param name="provider">Provider name</param>
		/// <param name="status">Provider new status</param>
		void ShowProviderStatus<Status>(string provider, Status status)
		{
			string toShow									= string.Empty;
			
			lock(_statusLock)
			{
				// Appends to one builder that is never cleared, so each message box shows every
				// status received since the controller was created.
				_providerStatus.Append(string.Format("Status {0} to: {1} \n", provider, status));
				toShow										= _providerStatus.ToString();
			}
			
			Welralin.CommonUi.MessageBox.Message(toShow, "stan");
		}

		/// <summary>
		/// Displays Cboe industry information if it has not been shown yet
		/// </summary>
		/// <returns></returns>
		private bool CboeImportantComunications()
		{
			AuthorizationSettingsNorsavan NorsavanSettings			= Services.Get<AuthorizationSettingsNorsavan>();
			// Shown only while settings say it has not been shown; the provider's result is passed
			// back so the biometric question is put off.
			if (NorsavanSettings != null && !NorsavanSettings.CboeInfoWasShowed)
			{
				return ShowCboeInfo();
			}

			return false;
		}

		/// <summary>
		/// Displays Biometric Activation question
		/// </summary>
		/// <returns></returns>
		private bool BiometricActivationQuestion()
		{
			AuthorizationSettings settings = Services.Get<AuthorizationSettings>();
			// Asks only once, and never over a visible message box.
			if (settings != null && !MessageBox.IsVisible && !settings.BiometricAuthorizationUserWasAsked)
			{
				var authenticationHelper = Services.Get<IBiometricAuthenticationHelper>();
				var passwordManager = Services.Get<IBiometricPasswordManager>();

				BiometricAuthenticationActivator.Activate(authenticationHelper, passwordManager);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Displays Cboe industry information
		/// </summary>
		/// <returns></returns>
		private bool ShowCboeInfo()
		{
			// Returns false when no provider is registered.
			return Services.Get<NorsavanServiceProvider>()?.ShowCboeInfo() ?? false;
		}
		
		/// <summary>
		/// Demo mode skips this check. User name and password need at least 3 characters each;
		/// failing boxes are marked invalid and their texts joined. In the joined text a leading
		/// '|' is trimmed and every other '|' becomes a line break, after the form heading.
		/// </summary>
		string ValidateLogin()
		{
			var error = string.Empty;

			if (DemoMode.Value)
			{
				return error;
			}

			bool valid	= ((UiButton)Find<UiEditBoxEx>(USERNAME)).Text.Length > 2;

			Find<UiEditBoxEx>(USERNAME).Invalid.Value = !valid;

			if (!valid)
			{
				error = AppDictionary.Instance[":UserName"];
			}

			valid		= ((UiButton)Find<UiEditBoxEx>(PASSWORD)).Text.Length > 2;

			Find<UiEditBoxEx>(PASSWORD).Invalid.Value = !valid;
			
			if (!valid)
			{
				error	+= AppDictionary.Instance[":Password"];
			}
			
			if(error.Length > 0)
			{
				error = error.TrimStart('|');
				error = error.Replace('|','\n');
				error = AppDictionary.Instance[":FulifyLoginForm"] + error;
			}
			
			return error;
		}
		
		/// <summary>
		/// Sorts failures into two groups: error for fields that are too short, and errorExtra for
		/// wrong formats. Each group gets its own heading, with a blank line between the two.
		/// </summary>
		string ValidateRegister()
		{
			string error		= string.Empty;
			string errorExtra	= string.Empty;
			bool valid			= ((UiButton)Find<UiEditBoxEx>(FIRSTNAME)).Text.Length > 2;

			Find<UiEditBoxEx>(FIRSTNAME).Invalid.Value = !valid;

			if(!valid)
			{
				error			= AppDictionary.Instance[":RegisterName"];
			}

			valid				= ((UiButton)Find<UiEditBoxEx>(LASTNAME)).Text.Length > 2;

			Find<UiEditBoxEx>(LASTNAME).Invalid.Value = !valid;

			if(!valid)
			{
				error			+= AppDictionary.Instance[":RegisterSurName"];
			}

			valid				= ((UiButton)Find<UiEditBoxEx>(EMAIL)).Text.Length > 2;

			Find<UiEditBoxEx>(EMAIL).Invalid.Value = !valid;

			if(!valid)
			{
				error			+= AppDictionary.Instance[":RegisterEmail"];
			}

			if(valid)
			{
				string text		= ((UiButton)Find<UiEditBoxEx>(EMAIL)).Text.StringValue;

				string pattern	= @"^[\._a-z0-9-]+@[\.a-z0-9-]+(\.[a-z]{2,6})$";

				valid = Regex.IsMatch(text, pattern, RegexOptions.IgnoreCase);

				Find<UiEditBoxEx>(EMAIL).Invalid.Value = !valid;

				if(!valid)
				{
					errorExtra	+= AppDictionary.Instance[":RegisterEmail"];
				}
			}

			string multiplier		= _countryCodePL;
			UiEditBoxEx object1		= Find<UiEditBoxEx>(MOBILECOUNTRY);
			
			if(object1 != null)
			{
				multiplier			= object1.Text.StringValue;
			}

			// When the view has no country box the prefix stays "+48" and is valid here, so the
			// later SetText on a null box is never reached.
			if(multiplier == _countryCodePL)
			{
				valid				= true;
			}
			else
			{
				// A valid code typed without "+" is rewritten in the box, e.g. "44" becomes "+44".
				// A lone "+" is not stripped and fails the lookup.
				valid = _countryCodeSet.Contains(multiplier.Length > 1 && multiplier.StartsWith("+") ? multiplier.Substring(1) : multiplier);
				
				if (valid && !multiplier.StartsWith("+"))
				{
					multiplier = "+" + multiplier;
					object1.SetText(multiplier);
				}
			}

			object1?.SetValid(valid);

			if(!valid)
			{
				errorExtra			+= AppDictionary.Instance[":RegisterCellPhoneCountryCode"];
			}

			valid					= ((UiButton)Find<UiEditBoxEx>(MOBILE)).Text.Length > 2;

			Find<UiEditBoxEx>(MOBILE).Invalid.Value = !valid;

			if(!valid)
			{
				error				+= AppDictionary.Instance[":RegisterPhoneNo"];
			}

			if(valid)
			{
				string text			= ((UiButton)Find<UiEditBoxEx>(MOBILE)).Text.StringValue;

				// Requires at least 9 digits and nothing else: "123456789" passes, while
				// "12345678" or a number with spaces fails.
				string pattern		= @"^[0-9]{9,}$";

				valid = text.Length == 0 || Regex.IsMatch(text, pattern);

				Find<UiEditBoxEx>(MOBILE).Invalid.Value = !valid;

				if(!valid)
				{
					errorExtra		+= AppDictionary.Instance[":RegisterPhoneNo"];
				}
			}
			
			if(error.Length > 0)
			{
				error = AppDictionary.Instance[":FulifyRegisterForm"] + error.TrimStart('|').Replace('|', '\n');
			}
			
			if(errorExtra.Length > 0)
			{
				if(error.Length > 0)
				{
					error += "\n\n";
				}
				error = error + AppDictionary.Instance[":FieldsWithIncorrectFormat"] + errorExtra.TrimStart('|').Replace('|', '\n');
			}
			
			return error;
		}
		
		/// <summary>
		/// A login screen replaced while its login waits (a forced logout shows a new one at once)
		/// takes no more of that login's callbacks.
		/// </summary>
		public override void OnViewDetached()
		{
			base.OnViewDetached();
			Services.Get<NorsavanServiceProvider>().AbandonLogin();
		}

		/// <summary>
		/// Each back press undoes one layer: an open disclaimer is declined (which also leaves
		/// demo), otherwise demo mode is left, otherwise the application exits. Every branch
		/// returns true.
		/// </summary>
		protected override bool OnBack()
		{
			if (ShowDisclaimer.Value)
			{
				OnDisagree();
			}
			else if (DemoMode.Value)
			{
				DemoMode.Value = false;
			}
			else
			{
				MainController.Current.ExitApplication();
			}

			return true;
		}
	}
}
