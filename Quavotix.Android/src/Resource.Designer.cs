#pragma warning disable 1591

namespace Quavotix.Android {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource
	{
		static Resource ()
		{
		   global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
		}
		
		public static void UpdateIdValues ()
		{
			global::SlidingMenuSharp.Resource.Attribute.behindOffset = global::Quavotix.Android.Resource.Attribute.behindOffset;
			global::SlidingMenuSharp.Resource.Attribute.behindScrollScale = global::Quavotix.Android.Resource.Attribute.behindScrollScale;
			global::SlidingMenuSharp.Resource.Attribute.behindWidth = global::Quavotix.Android.Resource.Attribute.behindWidth;
			global::SlidingMenuSharp.Resource.Attribute.fadeDegree = global::Quavotix.Android.Resource.Attribute.fadeDegree;
			global::SlidingMenuSharp.Resource.Attribute.fadeEnabled = global::Quavotix.Android.Resource.Attribute.fadeEnabled;
			global::SlidingMenuSharp.Resource.Attribute.mode = global::Quavotix.Android.Resource.Attribute.mode;
			global::SlidingMenuSharp.Resource.Attribute.selectorDrawable = global::Quavotix.Android.Resource.Attribute.selectorDrawable;
			global::SlidingMenuSharp.Resource.Attribute.selectorEnabled = global::Quavotix.Android.Resource.Attribute.selectorEnabled;
			global::SlidingMenuSharp.Resource.Attribute.shadowDrawable = global::Quavotix.Android.Resource.Attribute.shadowDrawable;
			global::SlidingMenuSharp.Resource.Attribute.shadowWidth = global::Quavotix.Android.Resource.Attribute.shadowWidth;
			global::SlidingMenuSharp.Resource.Attribute.touchModeAbove = global::Quavotix.Android.Resource.Attribute.touchModeAbove;
			global::SlidingMenuSharp.Resource.Attribute.touchModeBehind = global::Quavotix.Android.Resource.Attribute.touchModeBehind;
			global::SlidingMenuSharp.Resource.Attribute.viewAbove = global::Quavotix.Android.Resource.Attribute.viewAbove;
			global::SlidingMenuSharp.Resource.Attribute.viewBehind = global::Quavotix.Android.Resource.Attribute.viewBehind;
			global::SlidingMenuSharp.Resource.Id.fullscreen = global::Quavotix.Android.Resource.Id.fullscreen;
			global::SlidingMenuSharp.Resource.Id.left = global::Quavotix.Android.Resource.Id.left;
			global::SlidingMenuSharp.Resource.Id.margin = global::Quavotix.Android.Resource.Id.margin;
			global::SlidingMenuSharp.Resource.Id.right = global::Quavotix.Android.Resource.Id.right;
			global::SlidingMenuSharp.Resource.Id.selected_view = global::Quavotix.Android.Resource.Id.selected_view;
			global::SlidingMenuSharp.Resource.Id.slidingmenumain = global::Quavotix.Android.Resource.Id.slidingmenumain;
			global::SlidingMenuSharp.Resource.Layout.slidingmenumain = global::Quavotix.Android.Resource.Layout.slidingmenumain;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu = global::Quavotix.Android.Resource.Styleable.SlidingMenu;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_behindOffset = global::Quavotix.Android.Resource.Styleable.SlidingMenu_behindOffset;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_behindScrollScale = global::Quavotix.Android.Resource.Styleable.SlidingMenu_behindScrollScale;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_behindWidth = global::Quavotix.Android.Resource.Styleable.SlidingMenu_behindWidth;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_fadeDegree = global::Quavotix.Android.Resource.Styleable.SlidingMenu_fadeDegree;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_fadeEnabled = global::Quavotix.Android.Resource.Styleable.SlidingMenu_fadeEnabled;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_mode = global::Quavotix.Android.Resource.Styleable.SlidingMenu_mode;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_selectorDrawable = global::Quavotix.Android.Resource.Styleable.SlidingMenu_selectorDrawable;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_selectorEnabled = global::Quavotix.Android.Resource.Styleable.SlidingMenu_selectorEnabled;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_shadowDrawable = global::Quavotix.Android.Resource.Styleable.SlidingMenu_shadowDrawable;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_shadowWidth = global::Quavotix.Android.Resource.Styleable.SlidingMenu_shadowWidth;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_touchModeAbove = global::Quavotix.Android.Resource.Styleable.SlidingMenu_touchModeAbove;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_touchModeBehind = global::Quavotix.Android.Resource.Styleable.SlidingMenu_touchModeBehind;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_viewAbove = global::Quavotix.Android.Resource.Styleable.SlidingMenu_viewAbove;
			global::SlidingMenuSharp.Resource.Styleable.SlidingMenu_viewBehind = global::Quavotix.Android.Resource.Styleable.SlidingMenu_viewBehind;
			global::ModernHttpClient.Resource.String.library_name = global::Quavotix.Android.Resource.String.library_name;
			global::IxveZa.Resource.Raw.disconnected = global::Quavotix.Android.Resource.Raw.disconnected;
			global::IxveZa.Resource.Raw.dropped = global::Quavotix.Android.Resource.Raw.dropped;
			global::IxveZa.Resource.Raw.incoming = global::Quavotix.Android.Resource.Raw.incoming;
			global::IxveZa.Resource.Raw.US_ringback_tone = global::Quavotix.Android.Resource.Raw.US_ringback_tone;
			global::IxveZa.Resource.String.library_name = global::Quavotix.Android.Resource.String.library_name;
		}
		
		public class Animation
		{
			
			// aapt resource value: 0x7f040000
			public const int slide_down_in = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int slide_up_out = 2130968577;
			
			static Animation()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation()
			{
			}
		}
		
		public class Attribute
		{
			
			// aapt resource value: 0x7f010003
			public const int behindOffset = 2130771971;
			
			// aapt resource value: 0x7f010005
			public const int behindScrollScale = 2130771973;
			
			// aapt resource value: 0x7f010004
			public const int behindWidth = 2130771972;
			
			// aapt resource value: 0x7f01000b
			public const int fadeDegree = 2130771979;
			
			// aapt resource value: 0x7f01000a
			public const int fadeEnabled = 2130771978;
			
			// aapt resource value: 0x7f010000
			public const int mode = 2130771968;
			
			// aapt resource value: 0x7f01000d
			public const int selectorDrawable = 2130771981;
			
			// aapt resource value: 0x7f01000c
			public const int selectorEnabled = 2130771980;
			
			// aapt resource value: 0x7f010008
			public const int shadowDrawable = 2130771976;
			
			// aapt resource value: 0x7f010009
			public const int shadowWidth = 2130771977;
			
			// aapt resource value: 0x7f010006
			public const int touchModeAbove = 2130771974;
			
			// aapt resource value: 0x7f010007
			public const int touchModeBehind = 2130771975;
			
			// aapt resource value: 0x7f010001
			public const int viewAbove = 2130771969;
			
			// aapt resource value: 0x7f010002
			public const int viewBehind = 2130771970;
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute()
			{
			}
		}
		
		public class Color
		{
			
			// aapt resource value: 0x7f090029
			public const int ConfCall_StateText_Default = 2131296297;
			
			// aapt resource value: 0x7f09002a
			public const int ConfCall_StateText_Error = 2131296298;
			
			// aapt resource value: 0x7f09002b
			public const int ConfCall_StateText_Normal = 2131296299;
			
			// aapt resource value: 0x7f09002c
			public const int ConfCall_Text = 2131296300;
			
			// aapt resource value: 0x7f09002d
			public const int GreytextColor = 2131296301;
			
			// aapt resource value: 0x7f09002e
			public const int ProfilePageContentGray = 2131296302;
			
			// aapt resource value: 0x7f09002f
			public const int ProfilePageEntryBackground = 2131296303;
			
			// aapt resource value: 0x7f090030
			public const int SideMenuItemTextColor = 2131296304;
			
			// aapt resource value: 0x7f090026
			public const int active_call = 2131296294;
			
			// aapt resource value: 0x7f090027
			public const int background = 2131296295;
			
			// aapt resource value: 0x7f090031
			public const int background_material_light = 2131296305;
			
			// aapt resource value: 0x7f090008
			public const int black = 2131296264;
			
			// aapt resource value: 0x7f09000f
			public const int blue = 2131296271;
			
			// aapt resource value: 0x7f090032
			public const int chat_ongoinggroupconf = 2131296306;
			
			// aapt resource value: 0x7f090033
			public const int chat_scheduledgroupconf = 2131296307;
			
			// aapt resource value: 0x7f090034
			public const int everlasting_compane_grey = 2131296308;
			
			// aapt resource value: 0x7f090035
			public const int gray_darkest = 2131296309;
			
			// aapt resource value: 0x7f090036
			public const int gray_lighter = 2131296310;
			
			// aapt resource value: 0x7f090037
			public const int grey1 = 2131296311;
			
			// aapt resource value: 0x7f090038
			public const int light_gray_text = 2131296312;
			
			// aapt resource value: 0x7f090039
			public const int light_light_grey_background = 2131296313;
			
			// aapt resource value: 0x7f09003a
			public const int mid_grey = 2131296314;
			
			// aapt resource value: 0x7f09003b
			public const int quavotix_blue = 2131296315;
			
			// aapt resource value: 0x7f09003c
			public const int quavotix_gray = 2131296316;
			
			// aapt resource value: 0x7f09001f
			public const int quavotix_orange = 2131296287;
			
			// aapt resource value: 0x7f090010
			public const int dark_blue = 2131296272;
			
			// aapt resource value: 0x7f090009
			public const int dark_gray = 2131296265;
			
			// aapt resource value: 0x7f090025
			public const int external = 2131296293;
			
			// aapt resource value: 0x7f090001
			public const int font_black = 2131296257;
			
			// aapt resource value: 0x7f090003
			public const int font_dark_gray = 2131296259;
			
			// aapt resource value: 0x7f090002
			public const int font_gray = 2131296258;
			
			// aapt resource value: 0x7f090004
			public const int font_orange = 2131296260;
			
			// aapt resource value: 0x7f090000
			public const int font_white = 2131296256;
			
			// aapt resource value: 0x7f090016
			public const int green = 2131296278;
			
			// aapt resource value: 0x7f09001e
			public const int header_bottom_line = 2131296286;
			
			// aapt resource value: 0x7f090012
			public const int light_blue = 2131296274;
			
			// aapt resource value: 0x7f09000c
			public const int light_gray = 2131296268;
			
			// aapt resource value: 0x7f090017
			public const int light_green = 2131296279;
			
			// aapt resource value: 0x7f090013
			public const int lightest_blue = 2131296275;
			
			// aapt resource value: 0x7f09000d
			public const int lightest_gray = 2131296269;
			
			// aapt resource value: 0x7f090005
			public const int link = 2131296261;
			
			// aapt resource value: 0x7f090014
			public const int logo_blue = 2131296276;
			
			// aapt resource value: 0x7f090011
			public const int mid_blue = 2131296273;
			
			// aapt resource value: 0x7f09000a
			public const int mid_gray = 2131296266;
			
			// aapt resource value: 0x7f09000b
			public const int mid_gray_dark = 2131296267;
			
			// aapt resource value: 0x7f090028
			public const int navbar = 2131296296;
			
			// aapt resource value: 0x7f090006
			public const int orange = 2131296262;
			
			// aapt resource value: 0x7f090007
			public const int orange_light = 2131296263;
			
			// aapt resource value: 0x7f090021
			public const int presence_available = 2131296289;
			
			// aapt resource value: 0x7f090022
			public const int presence_away = 2131296290;
			
			// aapt resource value: 0x7f090023
			public const int presence_busy = 2131296291;
			
			// aapt resource value: 0x7f090024
			public const int presence_offline = 2131296292;
			
			// aapt resource value: 0x7f09001d
			public const int primary = 2131296285;
			
			// aapt resource value: 0x7f09003d
			public const int quavotix_red = 2131296317;
			
			// aapt resource value: 0x7f09003e
			public const int quavotix_status_active = 2131296318;
			
			// aapt resource value: 0x7f09003f
			public const int quavotix_white = 2131296319;
			
			// aapt resource value: 0x7f090018
			public const int red = 2131296280;
			
			// aapt resource value: 0x7f090020
			public const int side_bar_blue = 2131296288;
			
			// aapt resource value: 0x7f090015
			public const int teal = 2131296277;
			
			// aapt resource value: 0x7f090040
			public const int text_black = 2131296320;
			
			// aapt resource value: 0x7f090041
			public const int text_gray = 2131296321;
			
			// aapt resource value: 0x7f090042
			public const int text_white = 2131296322;
			
			// aapt resource value: 0x7f090043
			public const int theme_dark_accent = 2131296323;
			
			// aapt resource value: 0x7f09001a
			public const int transparent = 2131296282;
			
			// aapt resource value: 0x7f09001b
			public const int transparent_black = 2131296283;
			
			// aapt resource value: 0x7f09001c
			public const int transparent_white = 2131296284;
			
			// aapt resource value: 0x7f09000e
			public const int white = 2131296270;
			
			// aapt resource value: 0x7f090019
			public const int yellow = 2131296281;
			
			static Color()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color()
			{
			}
		}
		
		public class Dimension
		{
			
			// aapt resource value: 0x7f0a001d
			public const int actionbar_home_width = 2131361821;
			
			// aapt resource value: 0x7f0a001c
			public const int badge_height = 2131361820;
			
			// aapt resource value: 0x7f0a0016
			public const int button_height = 2131361814;
			
			// aapt resource value: 0x7f0a0017
			public const int directory_button_height = 2131361815;
			
			// aapt resource value: 0x7f0a000f
			public const int directory_cell_group_grid_height = 2131361807;
			
			// aapt resource value: 0x7f0a000d
			public const int directory_cell_height = 2131361805;
			
			// aapt resource value: 0x7f0a000e
			public const int directory_empty_cell_height = 2131361806;
			
			// aapt resource value: 0x7f0a0015
			public const int edit_text_height = 2131361813;
			
			// aapt resource value: 0x7f0a000b
			public const int font_size_button = 2131361803;
			
			// aapt resource value: 0x7f0a0007
			public const int font_size_h1 = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public const int font_size_h2 = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public const int font_size_h3 = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public const int font_size_h4 = 2131361802;
			
			// aapt resource value: 0x7f0a0006
			public const int font_size_title = 2131361798;
			
			// aapt resource value: 0x7f0a0010
			public const int group_member_cell_height = 2131361808;
			
			// aapt resource value: 0x7f0a0012
			public const int header_height = 2131361810;
			
			// aapt resource value: 0x7f0a000c
			public const int inbox_cell_height = 2131361804;
			
			// aapt resource value: 0x7f0a0001
			public const int list_padding = 2131361793;
			
			// aapt resource value: 0x7f0a001a
			public const int login_button_height = 2131361818;
			
			// aapt resource value: 0x7f0a0005
			public const int padding_large = 2131361797;
			
			// aapt resource value: 0x7f0a0004
			public const int padding_medium = 2131361796;
			
			// aapt resource value: 0x7f0a0003
			public const int padding_small = 2131361795;
			
			// aapt resource value: 0x7f0a0011
			public const int picker_cell_height = 2131361809;
			
			// aapt resource value: 0x7f0a0014
			public const int profile_entry_height = 2131361812;
			
			// aapt resource value: 0x7f0a0019
			public const int pstn_button_height = 2131361817;
			
			// aapt resource value: 0x7f0a0002
			public const int shadow_width = 2131361794;
			
			// aapt resource value: 0x7f0a001b
			public const int side_menu_button_height = 2131361819;
			
			// aapt resource value: 0x7f0a0000
			public const int slidingmenu_offset = 2131361792;
			
			// aapt resource value: 0x7f0a0013
			public const int voip_banner_height = 2131361811;
			
			// aapt resource value: 0x7f0a0018
			public const int voip_button_height = 2131361816;
			
			static Dimension()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Dimension()
			{
			}
		}
		
		public class Drawable
		{
			
			// aapt resource value: 0x7f0200d0
			public const int ArrowMissed = 2130837712;
			
			// aapt resource value: 0x7f0200d1
			public const int ArrowOutgoing = 2130837713;
			
			// aapt resource value: 0x7f0200d2
			public const int ContactPicker_Tab = 2130837714;
			
			// aapt resource value: 0x7f0200d3
			public const int EditTextInvertedBackgroundShadow = 2130837715;
			
			// aapt resource value: 0x7f0200d4
			public const int EditTextWhiteBackground = 2130837716;
			
			// aapt resource value: 0x7f0200d5
			public const int MagnifyingGlass = 2130837717;
			
			// aapt resource value: 0x7f020000
			public const int aarontwo = 2130837504;
			
			// aapt resource value: 0x7f0200d6
			public const int add = 2130837718;
			
			// aapt resource value: 0x7f020001
			public const int addmenudropdowntoggle = 2130837505;
			
			// aapt resource value: 0x7f0200d7
			public const int app_background = 2130837719;
			
			// aapt resource value: 0x7f020002
			public const int arrow = 2130837506;
			
			// aapt resource value: 0x7f0200d8
			public const int arrowincoming = 2130837720;
			
			// aapt resource value: 0x7f0200d9
			public const int blue_joined_call_indicator = 2130837721;
			
			// aapt resource value: 0x7f0200da
			public const int book = 2130837722;
			
			// aapt resource value: 0x7f020003
			public const int bordered_side_menu_section = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int button_call = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int button_chat = 2130837509;
			
			// aapt resource value: 0x7f020100
			public const int button_check_toggle_on = 2130837760;
			
			// aapt resource value: 0x7f020006
			public const int button_confscreen_invite = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int button_dropdown = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int button_green = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int button_inbox_call_icon = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int button_inbox_call_icon_orange = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int button_inbox_chat_icon = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int button_inbox_chat_icon_orange = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int button_inbox_directory_icon = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int button_invite_participants = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int button_main = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int button_main_blue = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int button_main_square = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int button_mute = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int button_network_0 = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int button_network_0_black = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int button_network_0_filled = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int button_network_0_filled_black = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int button_network_1 = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int button_network_1_black = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int button_network_1_filled = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int button_network_1_filled_black = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int button_network_2 = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int button_network_2_black = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int button_network_2_filled = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int button_network_2_filled_black = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int button_network_3 = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int button_network_3_black = 2130837536;
			
			// aapt resource value: 0x7f020021
			public const int button_network_3_filled = 2130837537;
			
			// aapt resource value: 0x7f020022
			public const int button_network_3_filled_black = 2130837538;
			
			// aapt resource value: 0x7f020023
			public const int button_network_4 = 2130837539;
			
			// aapt resource value: 0x7f020024
			public const int button_network_4_black = 2130837540;
			
			// aapt resource value: 0x7f020025
			public const int button_network_4_filled = 2130837541;
			
			// aapt resource value: 0x7f020026
			public const int button_network_4_filled_black = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int button_network_5 = 2130837543;
			
			// aapt resource value: 0x7f020028
			public const int button_network_5_black = 2130837544;
			
			// aapt resource value: 0x7f020029
			public const int button_network_5_filled = 2130837545;
			
			// aapt resource value: 0x7f02002a
			public const int button_network_5_filled_black = 2130837546;
			
			// aapt resource value: 0x7f02002b
			public const int button_pstn = 2130837547;
			
			// aapt resource value: 0x7f02002c
			public const int button_red = 2130837548;
			
			// aapt resource value: 0x7f02002d
			public const int button_secondary = 2130837549;
			
			// aapt resource value: 0x7f02002e
			public const int button_secondary_square = 2130837550;
			
			// aapt resource value: 0x7f02002f
			public const int button_speaker = 2130837551;
			
			// aapt resource value: 0x7f020030
			public const int button_teal = 2130837552;
			
			// aapt resource value: 0x7f020031
			public const int button_text_selector = 2130837553;
			
			// aapt resource value: 0x7f020032
			public const int buttoncall2 = 2130837554;
			
			// aapt resource value: 0x7f020033
			public const int buttoncallpop = 2130837555;
			
			// aapt resource value: 0x7f020034
			public const int buttonchat = 2130837556;
			
			// aapt resource value: 0x7f020035
			public const int buttonconfcall = 2130837557;
			
			// aapt resource value: 0x7f020036
			public const int buttonConfscreenAddNormal = 2130837558;
			
			// aapt resource value: 0x7f020037
			public const int buttoncontact = 2130837559;
			
			// aapt resource value: 0x7f020038
			public const int buttonCreateGroup = 2130837560;
			
			// aapt resource value: 0x7f020039
			public const int buttonDirectoryInviteNormal = 2130837561;
			
			// aapt resource value: 0x7f02003a
			public const int buttonDirectoryRoomNormal = 2130837562;
			
			// aapt resource value: 0x7f02003b
			public const int buttonemail = 2130837563;
			
			// aapt resource value: 0x7f02003c
			public const int buttonemail2 = 2130837564;
			
			// aapt resource value: 0x7f02003d
			public const int buttonInboxBigCallNormal = 2130837565;
			
			// aapt resource value: 0x7f02003e
			public const int buttonInboxBigChatNormal = 2130837566;
			
			// aapt resource value: 0x7f02003f
			public const int buttonInboxBigConfCallNormal = 2130837567;
			
			// aapt resource value: 0x7f020040
			public const int buttonInboxMenuNormal = 2130837568;
			
			// aapt resource value: 0x7f020041
			public const int buttonInboxSmallCallNormal = 2130837569;
			
			// aapt resource value: 0x7f020042
			public const int buttonInboxSmallChatNormal = 2130837570;
			
			// aapt resource value: 0x7f020043
			public const int buttonInboxSmallConfCallNormal = 2130837571;
			
			// aapt resource value: 0x7f020044
			public const int buttonnetwork5 = 2130837572;
			
			// aapt resource value: 0x7f020045
			public const int buttonnospeaker = 2130837573;
			
			// aapt resource value: 0x7f020046
			public const int buttonProfileChatNormal = 2130837574;
			
			// aapt resource value: 0x7f020047
			public const int buttonProfileConfCallNormal = 2130837575;
			
			// aapt resource value: 0x7f020048
			public const int buttonProfileEditNormal = 2130837576;
			
			// aapt resource value: 0x7f020049
			public const int buttonProfileLeaveNormal = 2130837577;
			
			// aapt resource value: 0x7f02004a
			public const int buttonProfileMemberNormal = 2130837578;
			
			// aapt resource value: 0x7f02004b
			public const int buttonProfileMuteNormal = 2130837579;
			
			// aapt resource value: 0x7f02004c
			public const int buttonProfileMuteNormalBlack = 2130837580;
			
			// aapt resource value: 0x7f02004d
			public const int buttonProfileMuteNormalDisabled = 2130837581;
			
			// aapt resource value: 0x7f02004e
			public const int buttonProfileMuteNormalDisabledBlack = 2130837582;
			
			// aapt resource value: 0x7f02004f
			public const int buttonProfileMuteSelected = 2130837583;
			
			// aapt resource value: 0x7f020050
			public const int buttonProfileMuteSelectedBlack = 2130837584;
			
			// aapt resource value: 0x7f020051
			public const int buttonProfileMuteSelectedDisabled = 2130837585;
			
			// aapt resource value: 0x7f020052
			public const int buttonProfileMuteSelectedDisabledBlack = 2130837586;
			
			// aapt resource value: 0x7f020053
			public const int buttonProfilePstnNormal = 2130837587;
			
			// aapt resource value: 0x7f020054
			public const int buttonProfileSettings = 2130837588;
			
			// aapt resource value: 0x7f020055
			public const int buttonProfileSpeakerNormal = 2130837589;
			
			// aapt resource value: 0x7f020056
			public const int buttonProfileSpeakerNormalBlack = 2130837590;
			
			// aapt resource value: 0x7f020057
			public const int buttonProfileSpeakerNormalDisabled = 2130837591;
			
			// aapt resource value: 0x7f020058
			public const int buttonProfileSpeakerNormalDisabledBlack = 2130837592;
			
			// aapt resource value: 0x7f020059
			public const int buttonProfileSpeakerSelected = 2130837593;
			
			// aapt resource value: 0x7f02005a
			public const int buttonProfileSpeakerSelectedBlack = 2130837594;
			
			// aapt resource value: 0x7f02005b
			public const int buttonProfileSpeakerSelectedDisabled = 2130837595;
			
			// aapt resource value: 0x7f02005c
			public const int buttonProfileSpeakerSelectedDisabledBlack = 2130837596;
			
			// aapt resource value: 0x7f02005d
			public const int buttonProfileVoipNormal = 2130837597;
			
			// aapt resource value: 0x7f02005e
			public const int buttonSettings = 2130837598;
			
			// aapt resource value: 0x7f02005f
			public const int callgrey = 2130837599;
			
			// aapt resource value: 0x7f0200db
			public const int chat_button = 2130837723;
			
			// aapt resource value: 0x7f0200dc
			public const int chat_send_btn_stateful = 2130837724;
			
			// aapt resource value: 0x7f0200dd
			public const int chat_top_left_selector = 2130837725;
			
			// aapt resource value: 0x7f020060
			public const int chatbubble = 2130837600;
			
			// aapt resource value: 0x7f020061
			public const int chatwhite = 2130837601;
			
			// aapt resource value: 0x7f020062
			public const int checkboxchecked = 2130837602;
			
			// aapt resource value: 0x7f020063
			public const int checkboxunchecked = 2130837603;
			
			// aapt resource value: 0x7f020064
			public const int circle = 2130837604;
			
			// aapt resource value: 0x7f020065
			public const int circleBlue = 2130837605;
			
			// aapt resource value: 0x7f020066
			public const int circleOrange = 2130837606;
			
			// aapt resource value: 0x7f020067
			public const int circleRed = 2130837607;
			
			// aapt resource value: 0x7f020068
			public const int circleWhite = 2130837608;
			
			// aapt resource value: 0x7f020069
			public const int closeView = 2130837609;
			
			// aapt resource value: 0x7f02006a
			public const int default_profile = 2130837610;
			
			// aapt resource value: 0x7f0200de
			public const int default_profile_picture = 2130837726;
			
			// aapt resource value: 0x7f0200df
			public const int default_profile_picture_thin_border = 2130837727;
			
			// aapt resource value: 0x7f0200e0
			public const int directory_shadow_noop = 2130837728;
			
			// aapt resource value: 0x7f02006b
			public const int divider_horizontal = 2130837611;
			
			// aapt resource value: 0x7f02006c
			public const int divider_vertical = 2130837612;
			
			// aapt resource value: 0x7f02006d
			public const int divider_vertical_light_orange = 2130837613;
			
			// aapt resource value: 0x7f02006e
			public const int downchevron = 2130837614;
			
			// aapt resource value: 0x7f02006f
			public const int dropdown_plus_down = 2130837615;
			
			// aapt resource value: 0x7f020070
			public const int dropdown_plus_up = 2130837616;
			
			// aapt resource value: 0x7f020071
			public const int edit_text_cursor = 2130837617;
			
			// aapt resource value: 0x7f020101
			public const int eicon = 2130837761;
			
			// aapt resource value: 0x7f0200e1
			public const int empty = 2130837729;
			
			// aapt resource value: 0x7f020072
			public const int fastscroll_thumb_normal = 2130837618;
			
			// aapt resource value: 0x7f020073
			public const int fastscroll_thumb_pressed = 2130837619;
			
			// aapt resource value: 0x7f020074
			public const int fastscroll_thumb_selector = 2130837620;
			
			// aapt resource value: 0x7f020102
			public const int gicon = 2130837762;
			
			// aapt resource value: 0x7f0200e2
			public const int globe = 2130837730;
			
			// aapt resource value: 0x7f020075
			public const int googlebutton = 2130837621;
			
			// aapt resource value: 0x7f0200e3
			public const int green_joined_call_indicator = 2130837731;
			
			// aapt resource value: 0x7f020076
			public const int groupinfo = 2130837622;
			
			// aapt resource value: 0x7f020077
			public const int Icon = 2130837623;
			
			// aapt resource value: 0x7f0200e4
			public const int header_background = 2130837732;
			
			// aapt resource value: 0x7f0200e5
			public const int horz_call = 2130837733;
			
			// aapt resource value: 0x7f0200e6
			public const int horz_conf_call = 2130837734;
			
			// aapt resource value: 0x7f0200e7
			public const int horz_edit = 2130837735;
			
			// aapt resource value: 0x7f0200e8
			public const int horz_leave = 2130837736;
			
			// aapt resource value: 0x7f0200e9
			public const int horz_msg = 2130837737;
			
			// aapt resource value: 0x7f0200ea
			public const int horz_profile = 2130837738;
			
			// aapt resource value: 0x7f0200eb
			public const int horz_pstn_call = 2130837739;
			
			// aapt resource value: 0x7f0200ec
			public const int ic_app_icon = 2130837740;
			
			// aapt resource value: 0x7f020078
			public const int icon_call = 2130837624;
			
			// aapt resource value: 0x7f020079
			public const int icon_chat = 2130837625;
			
			// aapt resource value: 0x7f02007a
			public const int Icon_dev = 2130837626;
			
			// aapt resource value: 0x7f02007b
			public const int icon_group_create = 2130837627;
			
			// aapt resource value: 0x7f02007c
			public const int iconConfcall = 2130837628;
			
			// aapt resource value: 0x7f02007d
			public const int iconInboxIncomingNormal = 2130837629;
			
			// aapt resource value: 0x7f02007e
			public const int iconInboxMissedcallNormal = 2130837630;
			
			// aapt resource value: 0x7f02007f
			public const int iconInboxOutgoingNormal = 2130837631;
			
			// aapt resource value: 0x7f020080
			public const int iconSearchExtraSpaceNormal = 2130837632;
			
			// aapt resource value: 0x7f020081
			public const int iconSearchMoreExtraSpaceNormal = 2130837633;
			
			// aapt resource value: 0x7f020082
			public const int iconSearchNormal = 2130837634;
			
			// aapt resource value: 0x7f020083
			public const int iconwhite = 2130837635;
			
			// aapt resource value: 0x7f020084
			public const int image_verify_email = 2130837636;
			
			// aapt resource value: 0x7f020085
			public const int imageDirectoryGraypresencelogoNormal = 2130837637;
			
			// aapt resource value: 0x7f020086
			public const int imageDirectoryOrangepresencelogoNormal = 2130837638;
			
			// aapt resource value: 0x7f020087
			public const int imageInboxLogoNormal = 2130837639;
			
			// aapt resource value: 0x7f020088
			public const int imageOnboardingCoworkersNormal = 2130837640;
			
			// aapt resource value: 0x7f020089
			public const int imageOnboardingEmailNormal = 2130837641;
			
			// aapt resource value: 0x7f02008a
			public const int imageOnboardingGmailNormal = 2130837642;
			
			// aapt resource value: 0x7f02008b
			public const int imageOnboardingInboxArrowNormal = 2130837643;
			
			// aapt resource value: 0x7f02008c
			public const int imageOnboardingSlideArrowsFadedNormal = 2130837644;
			
			// aapt resource value: 0x7f02008d
			public const int imageOnboardingSlideArrowsNormal = 2130837645;
			
			// aapt resource value: 0x7f02008e
			public const int imageOnboardingTapArrowsNormal = 2130837646;
			
			// aapt resource value: 0x7f02008f
			public const int imageOnboardingVerifyNormal = 2130837647;
			
			// aapt resource value: 0x7f020090
			public const int imagePickerCheckmarkDisabled = 2130837648;
			
			// aapt resource value: 0x7f020091
			public const int imagePickerCheckmarkEnabled = 2130837649;
			
			// aapt resource value: 0x7f020092
			public const int imagePickerEmailNormal = 2130837650;
			
			// aapt resource value: 0x7f020093
			public const int imagePickerPstnNormal = 2130837651;
			
			// aapt resource value: 0x7f020094
			public const int imagePickerUncheckedNormal = 2130837652;
			
			// aapt resource value: 0x7f020095
			public const int iosarrow = 2130837653;
			
			// aapt resource value: 0x7f0200ed
			public const int light_phone_graphic_nologo = 2130837741;
			
			// aapt resource value: 0x7f0200cf
			public const int login_bg = 2130837711;
			
			// aapt resource value: 0x7f020096
			public const int logo = 2130837654;
			
			// aapt resource value: 0x7f020097
			public const int mailicon = 2130837655;
			
			// aapt resource value: 0x7f020098
			public const int menu = 2130837656;
			
			// aapt resource value: 0x7f0200ee
			public const int network_0 = 2130837742;
			
			// aapt resource value: 0x7f0200ef
			public const int network_0_selected = 2130837743;
			
			// aapt resource value: 0x7f0200f0
			public const int network_100 = 2130837744;
			
			// aapt resource value: 0x7f0200f1
			public const int network_100_selected = 2130837745;
			
			// aapt resource value: 0x7f0200f2
			public const int network_20 = 2130837746;
			
			// aapt resource value: 0x7f0200f3
			public const int network_20_selected = 2130837747;
			
			// aapt resource value: 0x7f0200f4
			public const int network_40 = 2130837748;
			
			// aapt resource value: 0x7f0200f5
			public const int network_40_selected = 2130837749;
			
			// aapt resource value: 0x7f0200f6
			public const int network_60 = 2130837750;
			
			// aapt resource value: 0x7f0200f7
			public const int network_60_selected = 2130837751;
			
			// aapt resource value: 0x7f0200f8
			public const int network_80 = 2130837752;
			
			// aapt resource value: 0x7f0200f9
			public const int network_80_selected = 2130837753;
			
			// aapt resource value: 0x7f020099
			public const int newmsg = 2130837657;
			
			// aapt resource value: 0x7f02009a
			public const int notif_count_background = 2130837658;
			
			// aapt resource value: 0x7f0200fa
			public const int offline_gray = 2130837754;
			
			// aapt resource value: 0x7f020103
			public const int picker_token_bottom_border = 2130837763;
			
			// aapt resource value: 0x7f020104
			public const int picker_token_bottom_border_active = 2130837764;
			
			// aapt resource value: 0x7f020105
			public const int picker_token_presence_available = 2130837765;
			
			// aapt resource value: 0x7f020106
			public const int picker_token_presence_away = 2130837766;
			
			// aapt resource value: 0x7f02009b
			public const int presenceDotAvailable = 2130837659;
			
			// aapt resource value: 0x7f02009c
			public const int presenceDotAvailableNoBorder = 2130837660;
			
			// aapt resource value: 0x7f02009d
			public const int presenceDotAway = 2130837661;
			
			// aapt resource value: 0x7f02009e
			public const int presenceDotAwayNoBorder = 2130837662;
			
			// aapt resource value: 0x7f02009f
			public const int presenceDotBusy = 2130837663;
			
			// aapt resource value: 0x7f0200a0
			public const int presenceDotBusyNoBorder = 2130837664;
			
			// aapt resource value: 0x7f0200a1
			public const int presenceDotOffline = 2130837665;
			
			// aapt resource value: 0x7f0200a2
			public const int presenceDotOfflineNoBorder = 2130837666;
			
			// aapt resource value: 0x7f0200fb
			public const int presence_dot_available = 2130837755;
			
			// aapt resource value: 0x7f0200a3
			public const int profile_a = 2130837667;
			
			// aapt resource value: 0x7f0200a4
			public const int radio_button = 2130837668;
			
			// aapt resource value: 0x7f0200a5
			public const int radioselected = 2130837669;
			
			// aapt resource value: 0x7f0200a6
			public const int radioselecteddisabled = 2130837670;
			
			// aapt resource value: 0x7f0200a7
			public const int radiounselected = 2130837671;
			
			// aapt resource value: 0x7f0200a8
			public const int radiounselecteddisabled = 2130837672;
			
			// aapt resource value: 0x7f0200a9
			public const int rectangle = 2130837673;
			
			// aapt resource value: 0x7f0200aa
			public const int rectangle_dark_button = 2130837674;
			
			// aapt resource value: 0x7f0200ab
			public const int rectangle_disabled = 2130837675;
			
			// aapt resource value: 0x7f0200ac
			public const int rectangle_main = 2130837676;
			
			// aapt resource value: 0x7f0200ad
			public const int rectangle_secondary = 2130837677;
			
			// aapt resource value: 0x7f0200ae
			public const int roundbutton = 2130837678;
			
			// aapt resource value: 0x7f0200af
			public const int rounded_directory_image_shape = 2130837679;
			
			// aapt resource value: 0x7f0200b0
			public const int rounded_rectangle_black = 2130837680;
			
			// aapt resource value: 0x7f0200b1
			public const int rounded_rectangle_dark_gray = 2130837681;
			
			// aapt resource value: 0x7f0200b2
			public const int rounded_rectangle_disabled = 2130837682;
			
			// aapt resource value: 0x7f0200b3
			public const int rounded_rectangle_green = 2130837683;
			
			// aapt resource value: 0x7f0200b4
			public const int rounded_rectangle_light_gray = 2130837684;
			
			// aapt resource value: 0x7f0200b5
			public const int rounded_rectangle_main = 2130837685;
			
			// aapt resource value: 0x7f0200b6
			public const int rounded_rectangle_main_blue = 2130837686;
			
			// aapt resource value: 0x7f0200b7
			public const int rounded_rectangle_red = 2130837687;
			
			// aapt resource value: 0x7f0200b8
			public const int rounded_rectangle_secondary = 2130837688;
			
			// aapt resource value: 0x7f0200b9
			public const int rounded_rectangle_teal = 2130837689;
			
			// aapt resource value: 0x7f0200ba
			public const int rounded_rectangle_white = 2130837690;
			
			// aapt resource value: 0x7f0200bb
			public const int rounded_rectangle_yellow = 2130837691;
			
			// aapt resource value: 0x7f0200bc
			public const int roundedDefaultProfile = 2130837692;
			
			// aapt resource value: 0x7f0200bd
			public const int roundedrectangle = 2130837693;
			
			// aapt resource value: 0x7f0200be
			public const int roundedrectangleblack = 2130837694;
			
			// aapt resource value: 0x7f0200bf
			public const int roundedrectanglewhite = 2130837695;
			
			// aapt resource value: 0x7f0200c0
			public const int searchbox_rectangle = 2130837696;
			
			// aapt resource value: 0x7f0200c1
			public const int settings_camera = 2130837697;
			
			// aapt resource value: 0x7f0200c2
			public const int shadow = 2130837698;
			
			// aapt resource value: 0x7f0200fc
			public const int shadowright = 2130837756;
			
			// aapt resource value: 0x7f020107
			public const int sicon = 2130837767;
			
			// aapt resource value: 0x7f0200c3
			public const int sidemenu_icon_create_room = 2130837699;
			
			// aapt resource value: 0x7f0200c4
			public const int sidemenu_icon_invite = 2130837700;
			
			// aapt resource value: 0x7f0200c5
			public const int splash = 2130837701;
			
			// aapt resource value: 0x7f0200c6
			public const int splash2 = 2130837702;
			
			// aapt resource value: 0x7f0200c7
			public const int tab = 2130837703;
			
			// aapt resource value: 0x7f0200c8
			public const int tab_background_selector = 2130837704;
			
			// aapt resource value: 0x7f0200c9
			public const int tab_focused = 2130837705;
			
			// aapt resource value: 0x7f0200ca
			public const int tab_normal = 2130837706;
			
			// aapt resource value: 0x7f0200cb
			public const int tab_selected = 2130837707;
			
			// aapt resource value: 0x7f0200cc
			public const int upchevron = 2130837708;
			
			// aapt resource value: 0x7f0200fd
			public const int user_default_rounded = 2130837757;
			
			// aapt resource value: 0x7f0200fe
			public const int user_default_square = 2130837758;
			
			// aapt resource value: 0x7f0200cd
			public const int watermarkorange = 2130837709;
			
			// aapt resource value: 0x7f0200ce
			public const int watermarkwhite = 2130837710;
			
			// aapt resource value: 0x7f0200ff
			public const int welcome_gradiant = 2130837759;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public class Id
		{
			
			// aapt resource value: 0x7f080130
			public const int BrowseIndicator = 2131231024;
			
			// aapt resource value: 0x7f080131
			public const int BtnCall = 2131231025;
			
			// aapt resource value: 0x7f080132
			public const int BtnChat = 2131231026;
			
			// aapt resource value: 0x7f080133
			public const int Build_Expired_Update_Button = 2131231027;
			
			// aapt resource value: 0x7f080134
			public const int ConfCallParticipantDetails = 2131231028;
			
			// aapt resource value: 0x7f080135
			public const int ConfCallParticipantImage = 2131231029;
			
			// aapt resource value: 0x7f080136
			public const int ConfCallParticipantName = 2131231030;
			
			// aapt resource value: 0x7f080137
			public const int ConfCallParticipantsGridView = 2131231031;
			
			// aapt resource value: 0x7f080138
			public const int ConfCallStateInProgress = 2131231032;
			
			// aapt resource value: 0x7f080139
			public const int ConfCallStateInvitedImage = 2131231033;
			
			// aapt resource value: 0x7f08013a
			public const int Create_New_Conf_Group_Add_Participant_Button = 2131231034;
			
			// aapt resource value: 0x7f08013b
			public const int Create_New_Conf_Group_Done_Button = 2131231035;
			
			// aapt resource value: 0x7f08013c
			public const int Create_New_Conf_Group_EditText = 2131231036;
			
			// aapt resource value: 0x7f08013d
			public const int Create_New_Conf_Group_List = 2131231037;
			
			// aapt resource value: 0x7f08013e
			public const int CustomTextInput = 2131231038;
			
			// aapt resource value: 0x7f08004f
			public const int DirectoryCallButton = 2131230799;
			
			// aapt resource value: 0x7f08004e
			public const int DirectoryChatButton = 2131230798;
			
			// aapt resource value: 0x7f08013f
			public const int DirectoryContent = 2131231039;
			
			// aapt resource value: 0x7f080052
			public const int DirectoryContentEmptyImage = 2131230802;
			
			// aapt resource value: 0x7f080051
			public const int DirectoryContentEmptyImageContainer = 2131230801;
			
			// aapt resource value: 0x7f080053
			public const int DirectoryContentEmptyText = 2131230803;
			
			// aapt resource value: 0x7f08004a
			public const int DirectoryContentImg = 2131230794;
			
			// aapt resource value: 0x7f080049
			public const int DirectoryContentImgContainer = 2131230793;
			
			// aapt resource value: 0x7f08004c
			public const int DirectoryContentName = 2131230796;
			
			// aapt resource value: 0x7f0800da
			public const int DirectoryContentPresenceDot = 2131230938;
			
			// aapt resource value: 0x7f08004b
			public const int DirectoryContentRadioButton = 2131230795;
			
			// aapt resource value: 0x7f080058
			public const int DirectoryContentSectionHeader = 2131230808;
			
			// aapt resource value: 0x7f08004d
			public const int DirectoryContentSubtext = 2131230797;
			
			// aapt resource value: 0x7f080140
			public const int DirectoryEmptyImageView = 2131231040;
			
			// aapt resource value: 0x7f080141
			public const int DirectoryEmptyTextView = 2131231041;
			
			// aapt resource value: 0x7f080142
			public const int DirectorySearch = 2131231042;
			
			// aapt resource value: 0x7f080143
			public const int DirectorySearchResultList = 2131231043;
			
			// aapt resource value: 0x7f080144
			public const int DirectorySectionTitle = 2131231044;
			
			// aapt resource value: 0x7f080064
			public const int EmployeeGridImageView = 2131230820;
			
			// aapt resource value: 0x7f080063
			public const int EmployeeGridTextView = 2131230819;
			
			// aapt resource value: 0x7f080145
			public const int EmployeeName = 2131231045;
			
			// aapt resource value: 0x7f080146
			public const int EmployeePresenceIndicator = 2131231046;
			
			// aapt resource value: 0x7f080147
			public const int EmployeeProfilePicture = 2131231047;
			
			// aapt resource value: 0x7f080148
			public const int EmployeeProfilePromptShadow = 2131231048;
			
			// aapt resource value: 0x7f080149
			public const int EmployeeTitle = 2131231049;
			
			// aapt resource value: 0x7f08014a
			public const int GroupMemberDeparture = 2131231050;
			
			// aapt resource value: 0x7f08014b
			public const int GroupMemberOrganizer = 2131231051;
			
			// aapt resource value: 0x7f08014c
			public const int GroupMembers = 2131231052;
			
			// aapt resource value: 0x7f08014d
			public const int GroupName = 2131231053;
			
			// aapt resource value: 0x7f08014e
			public const int GroupProfileListView = 2131231054;
			
			// aapt resource value: 0x7f08007c
			public const int InboxContentCallInfo = 2131230844;
			
			// aapt resource value: 0x7f08007e
			public const int InboxContentCallInfoDetail = 2131230846;
			
			// aapt resource value: 0x7f08007d
			public const int InboxContentCallInfoIcon = 2131230845;
			
			// aapt resource value: 0x7f08007f
			public const int InboxContentChatMessage = 2131230847;
			
			// aapt resource value: 0x7f080078
			public const int InboxContentGroupIcon = 2131230840;
			
			// aapt resource value: 0x7f08007b
			public const int InboxContentMessageContainer = 2131230843;
			
			// aapt resource value: 0x7f08007a
			public const int InboxContentTitle = 2131230842;
			
			// aapt resource value: 0x7f080077
			public const int InboxContentTopContainer = 2131230839;
			
			// aapt resource value: 0x7f08014f
			public const int InboxID = 2131231055;
			
			// aapt resource value: 0x7f080150
			public const int InboxStatusImage = 2131231056;
			
			// aapt resource value: 0x7f080151
			public const int InboxStatusText = 2131231057;
			
			// aapt resource value: 0x7f080079
			public const int InboxTimeStampText = 2131230841;
			
			// aapt resource value: 0x7f080076
			public const int InboxUnreadCircle = 2131230838;
			
			// aapt resource value: 0x7f0800d6
			public const int InvitePickerTabs = 2131230934;
			
			// aapt resource value: 0x7f0800d5
			public const int InvitePickerTabsContainer = 2131230933;
			
			// aapt resource value: 0x7f0800d9
			public const int InviteTabsPager = 2131230937;
			
			// aapt resource value: 0x7f080152
			public const int LastMessageTimeStamp = 2131231058;
			
			// aapt resource value: 0x7f080085
			public const int LoginEmailEditText = 2131230853;
			
			// aapt resource value: 0x7f080086
			public const int LoginEmailOkButton = 2131230854;
			
			// aapt resource value: 0x7f080088
			public const int LoginGoogleAccountsList = 2131230856;
			
			// aapt resource value: 0x7f080087
			public const int LoginGoogleHeaderTextView = 2131230855;
			
			// aapt resource value: 0x7f08008a
			public const int LoginGoogleListViewRowButton = 2131230858;
			
			// aapt resource value: 0x7f080089
			public const int LoginGoogleNotListedButton = 2131230857;
			
			// aapt resource value: 0x7f08008b
			public const int LoginIntroGoogleButton = 2131230859;
			
			// aapt resource value: 0x7f08008e
			public const int LoginPinEditText = 2131230862;
			
			// aapt resource value: 0x7f08008c
			public const int LoginPinEmailMessage = 2131230860;
			
			// aapt resource value: 0x7f08008d
			public const int LoginPinEmailText = 2131230861;
			
			// aapt resource value: 0x7f08008f
			public const int LoginPinOkButton = 2131230863;
			
			// aapt resource value: 0x7f080090
			public const int LoginPinResendButton = 2131230864;
			
			// aapt resource value: 0x7f080153
			public const int NuxInviteEmail = 2131231059;
			
			// aapt resource value: 0x7f0800cb
			public const int NuxInviteEntryEmail = 2131230923;
			
			// aapt resource value: 0x7f0800ca
			public const int NuxInviteEntryRadioButton = 2131230922;
			
			// aapt resource value: 0x7f0800c5
			public const int NuxInviteInputAddButton = 2131230917;
			
			// aapt resource value: 0x7f0800c4
			public const int NuxInviteInputContainer = 2131230916;
			
			// aapt resource value: 0x7f0800c7
			public const int NuxInviteInputDomain = 2131230919;
			
			// aapt resource value: 0x7f0800c6
			public const int NuxInviteInputEditText = 2131230918;
			
			// aapt resource value: 0x7f0800c9
			public const int NuxInviteListView = 2131230921;
			
			// aapt resource value: 0x7f080154
			public const int NuxInviteRadioButton = 2131231060;
			
			// aapt resource value: 0x7f0800c8
			public const int NuxInviteSendButton = 2131230920;
			
			// aapt resource value: 0x7f0800c3
			public const int NuxInviteSkip = 2131230915;
			
			// aapt resource value: 0x7f0800c2
			public const int NuxInviteTitle = 2131230914;
			
			// aapt resource value: 0x7f0800cd
			public const int NuxWelcomeDetailedText = 2131230925;
			
			// aapt resource value: 0x7f0800ce
			public const int NuxWelcomeMoreDetailedText = 2131230926;
			
			// aapt resource value: 0x7f0800cf
			public const int NuxWelcomeNextButton = 2131230927;
			
			// aapt resource value: 0x7f0800cc
			public const int NuxWelcomeTitleText = 2131230924;
			
			// aapt resource value: 0x7f080155
			public const int Nux_Activity_FrameLayout = 2131231061;
			
			// aapt resource value: 0x7f080156
			public const int Nux_Invite_Add_Email_Button = 2131231062;
			
			// aapt resource value: 0x7f080157
			public const int Nux_Invite_List = 2131231063;
			
			// aapt resource value: 0x7f080158
			public const int Nux_Invite_Manual_Domain_TextView = 2131231064;
			
			// aapt resource value: 0x7f080159
			public const int Nux_Invite_Manual_Input_Edit_Text = 2131231065;
			
			// aapt resource value: 0x7f08015a
			public const int Nux_Invite_Send_Button = 2131231066;
			
			// aapt resource value: 0x7f08015b
			public const int Nux_Invite_Skip_Button = 2131231067;
			
			// aapt resource value: 0x7f08015c
			public const int Nux_Welcome_Button = 2131231068;
			
			// aapt resource value: 0x7f08015d
			public const int Nux_Welcome_TextView = 2131231069;
			
			// aapt resource value: 0x7f08015e
			public const int ParticipantSectionTitle = 2131231070;
			
			// aapt resource value: 0x7f0800d8
			public const int PickerDoneButton = 2131230936;
			
			// aapt resource value: 0x7f0800d4
			public const int PickerSearchDimmingView = 2131230932;
			
			// aapt resource value: 0x7f0800d3
			public const int PickerSearchList = 2131230931;
			
			// aapt resource value: 0x7f0800d0
			public const int PickerSearchView = 2131230928;
			
			// aapt resource value: 0x7f0800d2
			public const int PickerTokenizerScrollView = 2131230930;
			
			// aapt resource value: 0x7f0800d1
			public const int PickerTokenizerScrollViewContainer = 2131230929;
			
			// aapt resource value: 0x7f08015f
			public const int ProfilePageEntryDeleteButton = 2131231071;
			
			// aapt resource value: 0x7f080160
			public const int ProfilePageEntryName = 2131231072;
			
			// aapt resource value: 0x7f080161
			public const int ProfilePageEntryNameSpinner = 2131231073;
			
			// aapt resource value: 0x7f080162
			public const int ProfilePageEntryValue = 2131231074;
			
			// aapt resource value: 0x7f080163
			public const int ProfilePageEntryValueEditText = 2131231075;
			
			// aapt resource value: 0x7f080164
			public const int ProfilePhoto = 2131231076;
			
			// aapt resource value: 0x7f080165
			public const int ProfileSectionHeader = 2131231077;
			
			// aapt resource value: 0x7f080166
			public const int PstnLabel = 2131231078;
			
			// aapt resource value: 0x7f080167
			public const int PstnNumber = 2131231079;
			
			// aapt resource value: 0x7f080168
			public const int SelectBtn = 2131231080;
			
			// aapt resource value: 0x7f080169
			public const int SideMenuCreateRoom = 2131231081;
			
			// aapt resource value: 0x7f08016a
			public const int SideMenuCreateRoomInvitedCount = 2131231082;
			
			// aapt resource value: 0x7f08016b
			public const int SideMenuInvite = 2131231083;
			
			// aapt resource value: 0x7f08016c
			public const int SideMenuInviteLabel = 2131231084;
			
			// aapt resource value: 0x7f08016d
			public const int SideMenuProfile = 2131231085;
			
			// aapt resource value: 0x7f08016e
			public const int SideMenuProfileImage = 2131231086;
			
			// aapt resource value: 0x7f08016f
			public const int SideMenuProfileName = 2131231087;
			
			// aapt resource value: 0x7f080170
			public const int StatusBar = 2131231088;
			
			// aapt resource value: 0x7f080171
			public const int StatusTextView = 2131231089;
			
			// aapt resource value: 0x7f080172
			public const int action_container = 2131231090;
			
			// aapt resource value: 0x7f080006
			public const int addDropdownMenuItemImage = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int addDropdownMenuItemText = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int alertDialogEditText = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int alertDialogImageView = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int alertDialogTextView = 2131230730;
			
			// aapt resource value: 0x7f080173
			public const int authorLbl = 2131231091;
			
			// aapt resource value: 0x7f080174
			public const int bottom_border = 2131231092;
			
			// aapt resource value: 0x7f080175
			public const int btnCreateNetGroup = 2131231093;
			
			// aapt resource value: 0x7f080176
			public const int btn_icon = 2131231094;
			
			// aapt resource value: 0x7f080177
			public const int btn_title = 2131231095;
			
			// aapt resource value: 0x7f08000d
			public const int buildExpiredDownloadButton = 2131230733;
			
			// aapt resource value: 0x7f08000b
			public const int buildExpiredExplanation = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int buildExpiredTitle = 2131230732;
			
			// aapt resource value: 0x7f080107
			public const int callActionButtonContainer = 2131230983;
			
			// aapt resource value: 0x7f08010b
			public const int callAltNumberButton = 2131230987;
			
			// aapt resource value: 0x7f08010c
			public const int callAltNumberButton2 = 2131230988;
			
			// aapt resource value: 0x7f08010d
			public const int callAltNumberButton3 = 2131230989;
			
			// aapt resource value: 0x7f080111
			public const int callHangupBtnContainer = 2131230993;
			
			// aapt resource value: 0x7f08010f
			public const int callIncallUIContainer = 2131230991;
			
			// aapt resource value: 0x7f080110
			public const int callIncallUIContainerBackground = 2131230992;
			
			// aapt resource value: 0x7f080178
			public const int callIndicator = 2131231096;
			
			// aapt resource value: 0x7f0800ba
			public const int callMenuPSTNItem = 2131230906;
			
			// aapt resource value: 0x7f0800bb
			public const int callMenuStartFreeCall = 2131230907;
			
			// aapt resource value: 0x7f080035
			public const int callOfferAcceptBtn = 2131230773;
			
			// aapt resource value: 0x7f080032
			public const int callOfferButtonLayout = 2131230770;
			
			// aapt resource value: 0x7f080109
			public const int callOfferButtonLayoutsContainer = 2131230985;
			
			// aapt resource value: 0x7f080034
			public const int callOfferRejectAndChatBtn = 2131230772;
			
			// aapt resource value: 0x7f080033
			public const int callOfferRejectBtn = 2131230771;
			
			// aapt resource value: 0x7f080102
			public const int callPeerInfoContainer = 2131230978;
			
			// aapt resource value: 0x7f080023
			public const int callPeerLogoContainer = 2131230755;
			
			// aapt resource value: 0x7f080105
			public const int callPeerName = 2131230981;
			
			// aapt resource value: 0x7f080104
			public const int callPeerThumb = 2131230980;
			
			// aapt resource value: 0x7f080103
			public const int callPeerThumbContainer = 2131230979;
			
			// aapt resource value: 0x7f080106
			public const int callPeerTitleAndCompany = 2131230982;
			
			// aapt resource value: 0x7f080101
			public const int callRootView = 2131230977;
			
			// aapt resource value: 0x7f08010e
			public const int callStartBtn = 2131230990;
			
			// aapt resource value: 0x7f08010a
			public const int callStartButtonLayout = 2131230986;
			
			// aapt resource value: 0x7f080116
			public const int callStatCommonInfoSection = 2131230998;
			
			// aapt resource value: 0x7f080118
			public const int callStatLocalIpAddress = 2131231000;
			
			// aapt resource value: 0x7f080119
			public const int callStatRTT = 2131231001;
			
			// aapt resource value: 0x7f080120
			public const int callStatReceivingBandwidth = 2131231008;
			
			// aapt resource value: 0x7f080122
			public const int callStatReceivingJitter = 2131231010;
			
			// aapt resource value: 0x7f080121
			public const int callStatReceivingLoss = 2131231009;
			
			// aapt resource value: 0x7f08011f
			public const int callStatReceivingTitle = 2131231007;
			
			// aapt resource value: 0x7f08011a
			public const int callStatRemoteIpAddress = 2131231002;
			
			// aapt resource value: 0x7f08011c
			public const int callStatSendingBandwidth = 2131231004;
			
			// aapt resource value: 0x7f08011e
			public const int callStatSendingJitter = 2131231006;
			
			// aapt resource value: 0x7f08011d
			public const int callStatSendingLoss = 2131231005;
			
			// aapt resource value: 0x7f08011b
			public const int callStatSendingTitle = 2131231003;
			
			// aapt resource value: 0x7f080117
			public const int callStatTitle = 2131230999;
			
			// aapt resource value: 0x7f080179
			public const int callText = 2131231097;
			
			// aapt resource value: 0x7f08017a
			public const int call_offer_container = 2131231098;
			
			// aapt resource value: 0x7f080108
			public const int chatCallStatContainer = 2131230984;
			
			// aapt resource value: 0x7f080115
			public const int chatCallStatusHangupBtn = 2131230997;
			
			// aapt resource value: 0x7f080112
			public const int chatCallStatusMute = 2131230994;
			
			// aapt resource value: 0x7f080114
			public const int chatCallStatusNetwork = 2131230996;
			
			// aapt resource value: 0x7f080113
			public const int chatCallStatusSpeaker = 2131230995;
			
			// aapt resource value: 0x7f0800af
			public const int chatContentDummy = 2131230895;
			
			// aapt resource value: 0x7f080019
			public const int chatContentImg = 2131230745;
			
			// aapt resource value: 0x7f080018
			public const int chatContentImgContainer = 2131230744;
			
			// aapt resource value: 0x7f08001b
			public const int chatContentSubtext = 2131230747;
			
			// aapt resource value: 0x7f08001a
			public const int chatContentText = 2131230746;
			
			// aapt resource value: 0x7f080016
			public const int chatInput = 2131230742;
			
			// aapt resource value: 0x7f0800a9
			public const int chatLastMsgContainer = 2131230889;
			
			// aapt resource value: 0x7f080014
			public const int chatList = 2131230740;
			
			// aapt resource value: 0x7f080011
			public const int chatMetaDataContainer = 2131230737;
			
			// aapt resource value: 0x7f08001c
			public const int chatMultiUserBannerText = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int chatMultiUserConfInfoContainer = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int chatMultiUserConfInfoTimerText = 2131230750;
			
			// aapt resource value: 0x7f080012
			public const int chatMultiUserInfoContainer = 2131230738;
			
			// aapt resource value: 0x7f08017b
			public const int chatPresenceDot = 2131231099;
			
			// aapt resource value: 0x7f080017
			public const int chatSendBtn = 2131230743;
			
			// aapt resource value: 0x7f080015
			public const int chatSendFieldButtonContainer = 2131230741;
			
			// aapt resource value: 0x7f08017c
			public const int chatSoloHeadingText = 2131231100;
			
			// aapt resource value: 0x7f0800ae
			public const int chatUnreadCircle = 2131230894;
			
			// aapt resource value: 0x7f08001f
			public const int chatUserBannerText = 2131230751;
			
			// aapt resource value: 0x7f080013
			public const int chatUserInfoContainer = 2131230739;
			
			// aapt resource value: 0x7f080010
			public const int chatVoipIcon = 2131230736;
			
			// aapt resource value: 0x7f08000f
			public const int chatVoipIconContainer = 2131230735;
			
			// aapt resource value: 0x7f08017d
			public const int chat_button = 2131231101;
			
			// aapt resource value: 0x7f08017e
			public const int chat_ongoingconf = 2131231102;
			
			// aapt resource value: 0x7f08017f
			public const int chat_ongoingconf_container = 2131231103;
			
			// aapt resource value: 0x7f080180
			public const int chat_ongoingconf_time = 2131231104;
			
			// aapt resource value: 0x7f080181
			public const int chat_title = 2131231105;
			
			// aapt resource value: 0x7f0800ac
			public const int chatsContentArrow = 2131230892;
			
			// aapt resource value: 0x7f0800ab
			public const int chatsContentIconsContainer = 2131230891;
			
			// aapt resource value: 0x7f0800aa
			public const int chatsContentLastMsg = 2131230890;
			
			// aapt resource value: 0x7f0800ad
			public const int chatsContentLastMsgTimestamp = 2131230893;
			
			// aapt resource value: 0x7f0800a7
			public const int chatsContentPublicPill = 2131230887;
			
			// aapt resource value: 0x7f0800a8
			public const int chatsContentPublicTxt = 2131230888;
			
			// aapt resource value: 0x7f0800a6
			public const int chatsContentTitle = 2131230886;
			
			// aapt resource value: 0x7f0800b0
			public const int chatsThumbBg = 2131230896;
			
			// aapt resource value: 0x7f0800b2
			public const int chatsThumbImg = 2131230898;
			
			// aapt resource value: 0x7f0800b1
			public const int chatsThumbInitials = 2131230897;
			
			// aapt resource value: 0x7f080182
			public const int chatsend_button = 2131231106;
			
			// aapt resource value: 0x7f080022
			public const int confCallChatUnreadCount = 2131230754;
			
			// aapt resource value: 0x7f080026
			public const int confCallControlButtons = 2131230758;
			
			// aapt resource value: 0x7f080030
			public const int confCallHangupBtn = 2131230768;
			
			// aapt resource value: 0x7f080027
			public const int confCallInCallButtonsContainer = 2131230759;
			
			// aapt resource value: 0x7f08002f
			public const int confCallInviteBtnText = 2131230767;
			
			// aapt resource value: 0x7f080031
			public const int confCallJoinBtn = 2131230769;
			
			// aapt resource value: 0x7f08002a
			public const int confCallMuteBtn = 2131230762;
			
			// aapt resource value: 0x7f08002b
			public const int confCallMuteBtnText = 2131230763;
			
			// aapt resource value: 0x7f08002e
			public const int confCallNetworkStatBtn = 2131230766;
			
			// aapt resource value: 0x7f080038
			public const int confCallParticipantInviteImage = 2131230776;
			
			// aapt resource value: 0x7f08003a
			public const int confCallParticipantName = 2131230778;
			
			// aapt resource value: 0x7f080039
			public const int confCallParticipantOrganizerBadge = 2131230777;
			
			// aapt resource value: 0x7f080037
			public const int confCallParticipantThumb = 2131230775;
			
			// aapt resource value: 0x7f080036
			public const int confCallParticipantThumbContainer = 2131230774;
			
			// aapt resource value: 0x7f08003b
			public const int confCallParticipantTitle = 2131230779;
			
			// aapt resource value: 0x7f08002c
			public const int confCallSpeakerBtn = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int confCallSpeakerBtnText = 2131230765;
			
			// aapt resource value: 0x7f080024
			public const int confCallStatusTxt = 2131230756;
			
			// aapt resource value: 0x7f080029
			public const int confDialInfoText = 2131230761;
			
			// aapt resource value: 0x7f08003d
			public const int confParticipantGridView = 2131230781;
			
			// aapt resource value: 0x7f080025
			public const int confParticipantListView = 2131230757;
			
			// aapt resource value: 0x7f08003c
			public const int confSectionTitle = 2131230780;
			
			// aapt resource value: 0x7f080183
			public const int conf_call_header = 2131231107;
			
			// aapt resource value: 0x7f080184
			public const int conference_answer = 2131231108;
			
			// aapt resource value: 0x7f080185
			public const int conference_din = 2131231109;
			
			// aapt resource value: 0x7f080186
			public const int conference_hangup = 2131231110;
			
			// aapt resource value: 0x7f080187
			public const int conference_incoming_container = 2131231111;
			
			// aapt resource value: 0x7f080188
			public const int conference_messages_count = 2131231112;
			
			// aapt resource value: 0x7f080189
			public const int conference_participants = 2131231113;
			
			// aapt resource value: 0x7f08018a
			public const int conference_reject = 2131231114;
			
			// aapt resource value: 0x7f08018b
			public const int conference_reject_and_chat = 2131231115;
			
			// aapt resource value: 0x7f08018c
			public const int conference_start = 2131231116;
			
			// aapt resource value: 0x7f08018d
			public const int conference_state = 2131231117;
			
			// aapt resource value: 0x7f08018e
			public const int connectivity_container = 2131231118;
			
			// aapt resource value: 0x7f08018f
			public const int contactPickerTabHost = 2131231119;
			
			// aapt resource value: 0x7f080190
			public const int contactPickerViewpager = 2131231120;
			
			// aapt resource value: 0x7f080191
			public const int contact_search_dim_view = 2131231121;
			
			// aapt resource value: 0x7f080192
			public const int contact_search_list = 2131231122;
			
			// aapt resource value: 0x7f080193
			public const int contact_search_list_done_btn = 2131231123;
			
			// aapt resource value: 0x7f080194
			public const int contact_search_query = 2131231124;
			
			// aapt resource value: 0x7f080195
			public const int createGroup_createRoomButton = 2131231125;
			
			// aapt resource value: 0x7f080196
			public const int createGroup_inviteButton = 2131231126;
			
			// aapt resource value: 0x7f080197
			public const int crop_photoview_image = 2131231127;
			
			// aapt resource value: 0x7f080198
			public const int dialog_message = 2131231128;
			
			// aapt resource value: 0x7f080048
			public const int directoryContainerView = 2131230792;
			
			// aapt resource value: 0x7f080050
			public const int directoryContentCompleteProfileBadge = 2131230800;
			
			// aapt resource value: 0x7f08006a
			public const int directoryContentExternalBadge = 2131230826;
			
			// aapt resource value: 0x7f080057
			public const int directoryContentGroupMembers = 2131230807;
			
			// aapt resource value: 0x7f080069
			public const int directoryContentGroupOwnerBadge = 2131230825;
			
			// aapt resource value: 0x7f080056
			public const int directoryContentGroupTitle = 2131230806;
			
			// aapt resource value: 0x7f080054
			public const int directoryGroupGridContainer = 2131230804;
			
			// aapt resource value: 0x7f080041
			public const int directoryHeaderBackBtn = 2131230785;
			
			// aapt resource value: 0x7f080040
			public const int directoryHeaderBackBtnContainer = 2131230784;
			
			// aapt resource value: 0x7f08003f
			public const int directoryHeaderContainer = 2131230783;
			
			// aapt resource value: 0x7f080042
			public const int directoryHeaderTitle = 2131230786;
			
			// aapt resource value: 0x7f080082
			public const int directoryLabelText = 2131230850;
			
			// aapt resource value: 0x7f08003e
			public const int directoryLayout = 2131230782;
			
			// aapt resource value: 0x7f080043
			public const int directoryList = 2131230787;
			
			// aapt resource value: 0x7f080005
			public const int dropdownGrid = 2131230725;
			
			// aapt resource value: 0x7f0800d7
			public const int dummyTabPickerContentView = 2131230935;
			
			// aapt resource value: 0x7f080062
			public const int editProfileBuildInfo = 2131230818;
			
			// aapt resource value: 0x7f08005b
			public const int editProfileEditButton = 2131230811;
			
			// aapt resource value: 0x7f08005a
			public const int editProfileHeaderContainer = 2131230810;
			
			// aapt resource value: 0x7f080059
			public const int editProfileLogoutButton = 2131230809;
			
			// aapt resource value: 0x7f08005c
			public const int editProfileSaveButton = 2131230812;
			
			// aapt resource value: 0x7f080060
			public const int editProfileStatus = 2131230816;
			
			// aapt resource value: 0x7f08005f
			public const int editProfileThumb = 2131230815;
			
			// aapt resource value: 0x7f08005e
			public const int editProfileThumbContainer = 2131230814;
			
			// aapt resource value: 0x7f08005d
			public const int editProfileThumbStatusContainer = 2131230813;
			
			// aapt resource value: 0x7f080199
			public const int edit_button = 2131231129;
			
			// aapt resource value: 0x7f08019a
			public const int edtGroupTitle = 2131231130;
			
			// aapt resource value: 0x7f080124
			public const int emailEditText = 2131231012;
			
			// aapt resource value: 0x7f080125
			public const int emailLbl = 2131231013;
			
			// aapt resource value: 0x7f08019b
			public const int emailSection = 2131231131;
			
			// aapt resource value: 0x7f0800a5
			public const int employeeImageGrid = 2131230885;
			
			// aapt resource value: 0x7f08019c
			public const int employee_emailTextView = 2131231132;
			
			// aapt resource value: 0x7f08019d
			public const int employee_participant_dialog_menu_call = 2131231133;
			
			// aapt resource value: 0x7f08019e
			public const int employee_participant_dialog_menu_send_message = 2131231134;
			
			// aapt resource value: 0x7f08019f
			public const int employee_phoneTextView = 2131231135;
			
			// aapt resource value: 0x7f0801a0
			public const int employee_presenceDotView = 2131231136;
			
			// aapt resource value: 0x7f0801a1
			public const int employee_profileImage = 2131231137;
			
			// aapt resource value: 0x7f0801a2
			public const int employee_statusTextView = 2131231138;
			
			// aapt resource value: 0x7f0801a3
			public const int employee_titleTextView = 2131231139;
			
			// aapt resource value: 0x7f0801a4
			public const int empty_inbox_panel = 2131231140;
			
			// aapt resource value: 0x7f0801a5
			public const int fragmentcontainer = 2131231141;
			
			// aapt resource value: 0x7f080003
			public const int fullscreen = 2131230723;
			
			// aapt resource value: 0x7f0801a6
			public const int general_inner_header_back_button = 2131231142;
			
			// aapt resource value: 0x7f0801a7
			public const int general_inner_header_chat_button = 2131231143;
			
			// aapt resource value: 0x7f0801a8
			public const int general_inner_header_label_line = 2131231144;
			
			// aapt resource value: 0x7f080126
			public const int googleAccountsList = 2131231014;
			
			// aapt resource value: 0x7f0801a9
			public const int gridview = 2131231145;
			
			// aapt resource value: 0x7f080067
			public const int groupActionButtonMain = 2131230823;
			
			// aapt resource value: 0x7f080066
			public const int groupActionButtonMember = 2131230822;
			
			// aapt resource value: 0x7f080065
			public const int groupActionButtonsContainer = 2131230821;
			
			// aapt resource value: 0x7f080055
			public const int groupDirectoryEmployeeImageGrid = 2131230805;
			
			// aapt resource value: 0x7f0801aa
			public const int groupHeading = 2131231146;
			
			// aapt resource value: 0x7f0801ab
			public const int groupJoinButton = 2131231147;
			
			// aapt resource value: 0x7f0801ac
			public const int groupLeaveButton = 2131231148;
			
			// aapt resource value: 0x7f080068
			public const int groupMemberList = 2131230824;
			
			// aapt resource value: 0x7f0801fa
			public const int groupMembersButton = 2131231226;
			
			// aapt resource value: 0x7f0801fb
			public const int groupNameEditText = 2131231227;
			
			// aapt resource value: 0x7f0801fc
			public const int groupSaveButton = 2131231228;
			
			// aapt resource value: 0x7f08006b
			public const int groupNameHeaderContainer = 2131230827;
			
			// aapt resource value: 0x7f08006c
			public const int groupNamePickerInstructions = 2131230828;
			
			// aapt resource value: 0x7f08006e
			public const int groupNamePickerStartBtn = 2131230830;
			
			// aapt resource value: 0x7f08006d
			public const int groupNamePickerTxtInput = 2131230829;
			
			// aapt resource value: 0x7f0801ad
			public const int header = 2131231149;
			
			// aapt resource value: 0x7f080072
			public const int headerBackBtn = 2131230834;
			
			// aapt resource value: 0x7f080071
			public const int headerBackBtnContainer = 2131230833;
			
			// aapt resource value: 0x7f0801ae
			public const int headerBackBtnCtrl = 2131231150;
			
			// aapt resource value: 0x7f080075
			public const int headerBottomLine = 2131230837;
			
			// aapt resource value: 0x7f08000e
			public const int headerContainer = 2131230734;
			
			// aapt resource value: 0x7f080070
			public const int headerErrorMessage = 2131230832;
			
			// aapt resource value: 0x7f080074
			public const int headerPresenceDot = 2131230836;
			
			// aapt resource value: 0x7f0801af
			public const int headerRootCtrl = 2131231151;
			
			// aapt resource value: 0x7f080073
			public const int headerTitle = 2131230835;
			
			// aapt resource value: 0x7f0801b0
			public const int headerTitleCtrl = 2131231152;
			
			// aapt resource value: 0x7f08006f
			public const int headerVoipInfo = 2131230831;
			
			// aapt resource value: 0x7f080100
			public const int headerVoipInfoIcon = 2131230976;
			
			// aapt resource value: 0x7f0800ff
			public const int headerVoipInfoTextView = 2131230975;
			
			// aapt resource value: 0x7f0801b1
			public const int header_btn_back = 2131231153;
			
			// aapt resource value: 0x7f0801b2
			public const int header_btn_edit = 2131231154;
			
			// aapt resource value: 0x7f0801b3
			public const int header_container = 2131231155;
			
			// aapt resource value: 0x7f0801b4
			public const int icon = 2131231156;
			
			// aapt resource value: 0x7f0801b5
			public const int image = 2131231157;
			
			// aapt resource value: 0x7f0801b6
			public const int inbox_action_call = 2131231158;
			
			// aapt resource value: 0x7f0801b7
			public const int inbox_action_call_label = 2131231159;
			
			// aapt resource value: 0x7f0801b8
			public const int inbox_action_chat = 2131231160;
			
			// aapt resource value: 0x7f0801b9
			public const int inbox_action_chat_label = 2131231161;
			
			// aapt resource value: 0x7f0801ba
			public const int inbox_action_confcall = 2131231162;
			
			// aapt resource value: 0x7f0801bb
			public const int inbox_action_confcall_label = 2131231163;
			
			// aapt resource value: 0x7f0801bc
			public const int inbox_dots = 2131231164;
			
			// aapt resource value: 0x7f0801bd
			public const int inbox_search_list_view = 2131231165;
			
			// aapt resource value: 0x7f0801be
			public const int inbox_search_view = 2131231166;
			
			// aapt resource value: 0x7f0801bf
			public const int itemCallMobile = 2131231167;
			
			// aapt resource value: 0x7f0801c0
			public const int itemCallOffice = 2131231168;
			
			// aapt resource value: 0x7f0801c1
			public const int label = 2131231169;
			
			// aapt resource value: 0x7f080001
			public const int left = 2131230721;
			
			// aapt resource value: 0x7f0801c2
			public const int listView = 2131231170;
			
			// aapt resource value: 0x7f080084
			public const int loginScreenBuildInfo = 2131230852;
			
			// aapt resource value: 0x7f080127
			public const int login_container = 2131231015;
			
			// aapt resource value: 0x7f080083
			public const int login_content = 2131230851;
			
			// aapt resource value: 0x7f080128
			public const int login_intro_connect_button = 2131231016;
			
			// aapt resource value: 0x7f080129
			public const int login_version_text = 2131231017;
			
			// aapt resource value: 0x7f08009d
			public const int mainActionButtonCall = 2131230877;
			
			// aapt resource value: 0x7f08009e
			public const int mainActionButtonCallLabel = 2131230878;
			
			// aapt resource value: 0x7f0800a3
			public const int mainActionButtonChat = 2131230883;
			
			// aapt resource value: 0x7f0800a2
			public const int mainActionButtonChatCircle = 2131230882;
			
			// aapt resource value: 0x7f0800a4
			public const int mainActionButtonChatLabel = 2131230884;
			
			// aapt resource value: 0x7f0800a0
			public const int mainActionButtonConf = 2131230880;
			
			// aapt resource value: 0x7f08009f
			public const int mainActionButtonConfCircle = 2131230879;
			
			// aapt resource value: 0x7f0800a1
			public const int mainActionButtonConfLabel = 2131230881;
			
			// aapt resource value: 0x7f08009c
			public const int mainActionButtonDirectoryCircle = 2131230876;
			
			// aapt resource value: 0x7f08009b
			public const int mainActionButtonsContainer = 2131230875;
			
			// aapt resource value: 0x7f080081
			public const int mainChatsList = 2131230849;
			
			// aapt resource value: 0x7f080080
			public const int mainChatsWatermark = 2131230848;
			
			// aapt resource value: 0x7f080095
			public const int mainContentLayout = 2131230869;
			
			// aapt resource value: 0x7f080096
			public const int mainContentLayoutHolder = 2131230870;
			
			// aapt resource value: 0x7f0800b6
			public const int mainContentNuxDirectoryArrows = 2131230902;
			
			// aapt resource value: 0x7f0800b5
			public const int mainContentNuxDirectoryOverlay = 2131230901;
			
			// aapt resource value: 0x7f080099
			public const int mainContentNuxInboxActionButtonArrow = 2131230873;
			
			// aapt resource value: 0x7f08009a
			public const int mainContentNuxInboxActionButtonLabelsContainer = 2131230874;
			
			// aapt resource value: 0x7f080098
			public const int mainContentNuxInboxIntroToDirectoryText = 2131230872;
			
			// aapt resource value: 0x7f080097
			public const int mainContentNuxInboxOverlay = 2131230871;
			
			// aapt resource value: 0x7f080092
			public const int mainHeaderContainer = 2131230866;
			
			// aapt resource value: 0x7f080093
			public const int mainHeaderSideSlideBtn = 2131230867;
			
			// aapt resource value: 0x7f080094
			public const int mainHeaderSideSlideBtnIcon = 2131230868;
			
			// aapt resource value: 0x7f080091
			public const int mainLayout = 2131230865;
			
			// aapt resource value: 0x7f0801c3
			public const int mainListView = 2131231171;
			
			// aapt resource value: 0x7f080004
			public const int margin = 2131230724;
			
			// aapt resource value: 0x7f0801c4
			public const int menucontainer = 2131231172;
			
			// aapt resource value: 0x7f0801c5
			public const int mid_container = 2131231173;
			
			// aapt resource value: 0x7f0801c6
			public const int mute_button = 2131231174;
			
			// aapt resource value: 0x7f08012a
			public const int name = 2131231018;
			
			// aapt resource value: 0x7f0801c7
			public const int networkErrorCtrl = 2131231175;
			
			// aapt resource value: 0x7f0801c8
			public const int network_button = 2131231176;
			
			// aapt resource value: 0x7f0800be
			public const int newConfGroupChooseMemberBtn = 2131230910;
			
			// aapt resource value: 0x7f0800bf
			public const int newConfGroupDoneBtn = 2131230911;
			
			// aapt resource value: 0x7f0800bc
			public const int newConfGroupHeaderContainer = 2131230908;
			
			// aapt resource value: 0x7f0800c0
			public const int newConfGroupMemberList = 2131230912;
			
			// aapt resource value: 0x7f0800bd
			public const int newConfGroupNameInput = 2131230909;
			
			// aapt resource value: 0x7f0801c9
			public const int new_chat_text = 2131231177;
			
			// aapt resource value: 0x7f08012b
			public const int notListedButton = 2131231019;
			
			// aapt resource value: 0x7f0800c1
			public const int nux_content = 2131230913;
			
			// aapt resource value: 0x7f0801ca
			public const int nux_directory_fragment_overlay = 2131231178;
			
			// aapt resource value: 0x7f0801cb
			public const int nux_inbox_fragment_overlay = 2131231179;
			
			// aapt resource value: 0x7f08012c
			public const int okButton = 2131231020;
			
			// aapt resource value: 0x7f0801cc
			public const int phoneSection = 2131231180;
			
			// aapt resource value: 0x7f08012d
			public const int pinEditText = 2131231021;
			
			// aapt resource value: 0x7f0800e9
			public const int profileEmailInfoContainer = 2131230953;
			
			// aapt resource value: 0x7f0800ea
			public const int profileEmailText = 2131230954;
			
			// aapt resource value: 0x7f0800e5
			public const int profileImageView = 2131230949;
			
			// aapt resource value: 0x7f0800e4
			public const int profileImageViewContainer = 2131230948;
			
			// aapt resource value: 0x7f0800e8
			public const int profileInfoDivider = 2131230952;
			
			// aapt resource value: 0x7f0800eb
			public const int profilePhoneInfoContainer = 2131230955;
			
			// aapt resource value: 0x7f0800ec
			public const int profilePhoneText = 2131230956;
			
			// aapt resource value: 0x7f0800e2
			public const int profileSectionAddEntry = 2131230946;
			
			// aapt resource value: 0x7f0800e0
			public const int profileSectionEntryEditText = 2131230944;
			
			// aapt resource value: 0x7f0800dc
			public const int profileSectionEntryLabel = 2131230940;
			
			// aapt resource value: 0x7f0800db
			public const int profileSectionEntryLabelContainer = 2131230939;
			
			// aapt resource value: 0x7f0800dd
			public const int profileSectionEntryLabelSpinner = 2131230941;
			
			// aapt resource value: 0x7f0800e1
			public const int profileSectionEntryRemoveButton = 2131230945;
			
			// aapt resource value: 0x7f0800de
			public const int profileSectionEntryRemoveButtonContainer = 2131230942;
			
			// aapt resource value: 0x7f0800df
			public const int profileSectionEntryValue = 2131230943;
			
			// aapt resource value: 0x7f0800e3
			public const int profileSectionHeaderText = 2131230947;
			
			// aapt resource value: 0x7f080061
			public const int profileSectionList = 2131230817;
			
			// aapt resource value: 0x7f0800e7
			public const int profileStatusText = 2131230951;
			
			// aapt resource value: 0x7f0800e6
			public const int profileTitleText = 2131230950;
			
			// aapt resource value: 0x7f0801cd
			public const int profile_img = 2131231181;
			
			// aapt resource value: 0x7f0801ce
			public const int profile_img_take_photo = 2131231182;
			
			// aapt resource value: 0x7f0801cf
			public const int profile_section_list = 2131231183;
			
			// aapt resource value: 0x7f0801d0
			public const int profile_txt_app_version = 2131231184;
			
			// aapt resource value: 0x7f0801d1
			public const int profile_txt_view_user_status_message = 2131231185;
			
			// aapt resource value: 0x7f0801d2
			public const int prompt_dialog_text = 2131231186;
			
			// aapt resource value: 0x7f0800ed
			public const int pstn_button_label = 2131230957;
			
			// aapt resource value: 0x7f0800ee
			public const int pstn_button_number = 2131230958;
			
			// aapt resource value: 0x7f0801d3
			public const int realtabcontent = 2131231187;
			
			// aapt resource value: 0x7f08012e
			public const int resendCodeBtn = 2131231022;
			
			// aapt resource value: 0x7f080002
			public const int right = 2131230722;
			
			// aapt resource value: 0x7f080000
			public const int selected_view = 2131230720;
			
			// aapt resource value: 0x7f080028
			public const int separator = 2131230760;
			
			// aapt resource value: 0x7f080047
			public const int sideMenuButtonsContainer = 2131230791;
			
			// aapt resource value: 0x7f0800b8
			public const int sideMenuCreateGroup = 2131230904;
			
			// aapt resource value: 0x7f0800f5
			public const int sideMenuCreateRoomCell = 2131230965;
			
			// aapt resource value: 0x7f0800f6
			public const int sideMenuCreateRoomCellIcon = 2131230966;
			
			// aapt resource value: 0x7f0800f7
			public const int sideMenuCreateRoomCellLabel = 2131230967;
			
			// aapt resource value: 0x7f0800b4
			public const int sideMenuDirectoryContainer = 2131230900;
			
			// aapt resource value: 0x7f0800b9
			public const int sideMenuDirectoryMenuList = 2131230905;
			
			// aapt resource value: 0x7f0800b7
			public const int sideMenuInvite = 2131230903;
			
			// aapt resource value: 0x7f0800f2
			public const int sideMenuInviteCell = 2131230962;
			
			// aapt resource value: 0x7f0800f3
			public const int sideMenuInviteCellIcon = 2131230963;
			
			// aapt resource value: 0x7f0800f4
			public const int sideMenuInviteCellLabel = 2131230964;
			
			// aapt resource value: 0x7f0800b3
			public const int sideMenuMain = 2131230899;
			
			// aapt resource value: 0x7f0800ef
			public const int sideMenuProfileCell = 2131230959;
			
			// aapt resource value: 0x7f0800f0
			public const int sideMenuProfileCellIcon = 2131230960;
			
			// aapt resource value: 0x7f0800f1
			public const int sideMenuProfileCellLabel = 2131230961;
			
			// aapt resource value: 0x7f080046
			public const int sideMenuSearchResultList = 2131230790;
			
			// aapt resource value: 0x7f080044
			public const int sideMenuSearchView = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int sideMenuSearchViewBottomBorder = 2131230789;
			
			// aapt resource value: 0x7f0800f8
			public const int signuploginGoogleLoginBtn = 2131230968;
			
			// aapt resource value: 0x7f0800f9
			public const int signuploginSubtitle = 2131230969;
			
			// aapt resource value: 0x7f0800fa
			public const int signuploginTitle = 2131230970;
			
			// aapt resource value: 0x7f0800fb
			public const int slidingmenumain = 2131230971;
			
			// aapt resource value: 0x7f0801d4
			public const int soloHeading = 2131231188;
			
			// aapt resource value: 0x7f0801d5
			public const int speaker_button = 2131231189;
			
			// aapt resource value: 0x7f0801d6
			public const int start_free_call_button = 2131231190;
			
			// aapt resource value: 0x7f0801d7
			public const int start_free_call_button_container = 2131231191;
			
			// aapt resource value: 0x7f0801d8
			public const int stats_container = 2131231192;
			
			// aapt resource value: 0x7f0801d9
			public const int stats_local_ip = 2131231193;
			
			// aapt resource value: 0x7f0801da
			public const int stats_receiving_bandwidth = 2131231194;
			
			// aapt resource value: 0x7f0801db
			public const int stats_receiving_jitter = 2131231195;
			
			// aapt resource value: 0x7f0801dc
			public const int stats_receiving_loss = 2131231196;
			
			// aapt resource value: 0x7f0801dd
			public const int stats_remote_ip = 2131231197;
			
			// aapt resource value: 0x7f0801de
			public const int stats_rtt = 2131231198;
			
			// aapt resource value: 0x7f0801df
			public const int stats_sending_bandwidth = 2131231199;
			
			// aapt resource value: 0x7f0801e0
			public const int stats_sending_jitter = 2131231200;
			
			// aapt resource value: 0x7f0801e1
			public const int stats_sending_loss = 2131231201;
			
			// aapt resource value: 0x7f080123
			public const int tab_text = 2131231011;
			
			// aapt resource value: 0x7f0801e2
			public const int test3 = 2131231202;
			
			// aapt resource value: 0x7f0801e3
			public const int textLbl = 2131231203;
			
			// aapt resource value: 0x7f0801e4
			public const int toggle_side_menu = 2131231204;
			
			// aapt resource value: 0x7f0801e5
			public const int tokenScrollView = 2131231205;
			
			// aapt resource value: 0x7f0801e6
			public const int tokenScrollView_layout = 2131231206;
			
			// aapt resource value: 0x7f0800fc
			public const int tokenizerContainer = 2131230972;
			
			// aapt resource value: 0x7f0800fd
			public const int tokenizerImageView = 2131230973;
			
			// aapt resource value: 0x7f0800fe
			public const int tokenizerTextView = 2131230974;
			
			// aapt resource value: 0x7f0801e7
			public const int tvGroupTitle = 2131231207;
			
			// aapt resource value: 0x7f08012f
			public const int version = 2131231023;
			
			// aapt resource value: 0x7f0801e8
			public const int video_call_invite = 2131231208;
			
			// aapt resource value: 0x7f0801e9
			public const int video_call_invite_label = 2131231209;
			
			// aapt resource value: 0x7f0801ea
			public const int video_call_mute = 2131231210;
			
			// aapt resource value: 0x7f0801eb
			public const int video_call_mute_label = 2131231211;
			
			// aapt resource value: 0x7f0801ec
			public const int video_call_speaker = 2131231212;
			
			// aapt resource value: 0x7f0801ed
			public const int video_call_speaker_label = 2131231213;
			
			// aapt resource value: 0x7f080021
			public const int voipChatIcon = 2131230753;
			
			// aapt resource value: 0x7f080020
			public const int voipChatIconContainer = 2131230752;
			
			// aapt resource value: 0x7f0801ee
			public const int voipInfo = 2131231214;
			
			// aapt resource value: 0x7f0801ef
			public const int voip_answer_accept_btn = 2131231215;
			
			// aapt resource value: 0x7f0801f0
			public const int voip_answer_reject_and_chat_btn = 2131231216;
			
			// aapt resource value: 0x7f0801f1
			public const int voip_answer_reject_btn = 2131231217;
			
			// aapt resource value: 0x7f0801f2
			public const int voip_hangup_button = 2131231218;
			
			// aapt resource value: 0x7f0801f3
			public const int voip_hangup_button_new = 2131231219;
			
			// aapt resource value: 0x7f0801f4
			public const int voip_peer_details = 2131231220;
			
			// aapt resource value: 0x7f0801f5
			public const int voip_peer_name = 2131231221;
			
			// aapt resource value: 0x7f0801f6
			public const int voip_peer_pic = 2131231222;
			
			// aapt resource value: 0x7f0801f7
			public const int voip_peer_pstn0 = 2131231223;
			
			// aapt resource value: 0x7f0801f8
			public const int voip_peer_pstn1 = 2131231224;
			
			// aapt resource value: 0x7f0801f9
			public const int voip_peer_pstn2 = 2131231225;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public class Integer
		{
			
			// aapt resource value: 0x7f0b0000
			public const int num_cols = 2131427328;
			
			static Integer()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer()
			{
			}
		}
		
		public class Layout
		{
			
			// aapt resource value: 0x7f030046
			public const int BuildExpiredActivity = 2130903110;
			
			// aapt resource value: 0x7f030047
			public const int ConfCall = 2130903111;
			
			// aapt resource value: 0x7f030048
			public const int ConfCallParticipantGridItem = 2130903112;
			
			// aapt resource value: 0x7f030049
			public const int Contacts_Activity = 2130903113;
			
			// aapt resource value: 0x7f03004a
			public const int ConversationMessage = 2130903114;
			
			// aapt resource value: 0x7f03004b
			public const int ConversationMessageMe = 2130903115;
			
			// aapt resource value: 0x7f03004c
			public const int ConversationMessageMeta = 2130903116;
			
			// aapt resource value: 0x7f03004d
			public const int CreateNewConfGroupActivity = 2130903117;
			
			// aapt resource value: 0x7f03004e
			public const int CropphotoDialogLayout = 2130903118;
			
			// aapt resource value: 0x7f03004f
			public const int CustomTextInputAlert = 2130903119;
			
			// aapt resource value: 0x7f030050
			public const int DirectoryLayout = 2130903120;
			
			// aapt resource value: 0x7f030051
			public const int EditProfileLayout = 2130903121;
			
			// aapt resource value: 0x7f030052
			public const int GroupNameEntryLayout = 2130903122;
			
			// aapt resource value: 0x7f030053
			public const int HalfSizeEditTextLayout = 2130903123;
			
			// aapt resource value: 0x7f030054
			public const int HalfSizeSpinnerDropdownView = 2130903124;
			
			// aapt resource value: 0x7f030055
			public const int InboxLayout = 2130903125;
			
			// aapt resource value: 0x7f030056
			public const int MainActivity = 2130903126;
			
			// aapt resource value: 0x7f030057
			public const int NuxInviteEntry = 2130903127;
			
			// aapt resource value: 0x7f030058
			public const int Other_Token = 2130903128;
			
			// aapt resource value: 0x7f030059
			public const int PickerListLayout = 2130903129;
			
			// aapt resource value: 0x7f03005a
			public const int PickerRowEmployeeLayout = 2130903130;
			
			// aapt resource value: 0x7f03005b
			public const int PickerRowGroupLayout = 2130903131;
			
			// aapt resource value: 0x7f03005c
			public const int ProfilePageAddEntryLayout = 2130903132;
			
			// aapt resource value: 0x7f03005d
			public const int ProfilePageEntryLayout = 2130903133;
			
			// aapt resource value: 0x7f03005e
			public const int ProfilePageLogoutEntryLayout = 2130903134;
			
			// aapt resource value: 0x7f03005f
			public const int ProfilePageSectionHeaderLayout = 2130903135;
			
			// aapt resource value: 0x7f030060
			public const int SideMenuLayout = 2130903136;
			
			// aapt resource value: 0x7f030061
			public const int SlideMenu = 2130903137;
			
			// aapt resource value: 0x7f030062
			public const int VoipLayout = 2130903138;
			
			// aapt resource value: 0x7f030000
			public const int actions_dropdown = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int AddDropdownMenuItem = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int alert_dialog_edittext_layout = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int alert_dialog_image_preview_layout = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int alert_dialog_layout = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int build_expired = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int chat = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int chat_content = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int chat_content_me = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int chat_content_meta = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int chat_multiuser_info = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int chat_user_info = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int conf_call = 2130903052;
			
			// aapt resource value: 0x7f030063
			public const int conf_call_section_view = 2130903139;
			
			// aapt resource value: 0x7f03000d
			public const int conf_participant = 2130903053;
			
			// aapt resource value: 0x7f03000e
			public const int conf_section = 2130903054;
			
			// aapt resource value: 0x7f030064
			public const int dialog_generic = 2130903140;
			
			// aapt resource value: 0x7f03000f
			public const int directory = 2130903055;
			
			// aapt resource value: 0x7f030010
			public const int directory_container = 2130903056;
			
			// aapt resource value: 0x7f030011
			public const int directory_employee_content = 2130903057;
			
			// aapt resource value: 0x7f030012
			public const int directory_empty_content = 2130903058;
			
			// aapt resource value: 0x7f030013
			public const int directory_group_content = 2130903059;
			
			// aapt resource value: 0x7f030014
			public const int directory_section_header_content = 2130903060;
			
			// aapt resource value: 0x7f030015
			public const int edit_profile = 2130903061;
			
			// aapt resource value: 0x7f030016
			public const int EmployeeImageGridRow = 2130903062;
			
			// aapt resource value: 0x7f030042
			public const int GoogleSignIn = 2130903106;
			
			// aapt resource value: 0x7f030043
			public const int GoogleSignInRow = 2130903107;
			
			// aapt resource value: 0x7f030017
			public const int group = 2130903063;
			
			// aapt resource value: 0x7f030018
			public const int group_member_content = 2130903064;
			
			// aapt resource value: 0x7f030019
			public const int GroupNamePicker = 2130903065;
			
			// aapt resource value: 0x7f03001a
			public const int header_simple = 2130903066;
			
			// aapt resource value: 0x7f030065
			public const int horizontal_button = 2130903141;
			
			// aapt resource value: 0x7f030066
			public const int horizontal_buttons = 2130903142;
			
			// aapt resource value: 0x7f03001b
			public const int inbox_content = 2130903067;
			
			// aapt resource value: 0x7f03001c
			public const int inbox_layout = 2130903068;
			
			// aapt resource value: 0x7f03001d
			public const int label = 2130903069;
			
			// aapt resource value: 0x7f030044
			public const int login_intro = 2130903108;
			
			// aapt resource value: 0x7f030045
			public const int login_master = 2130903109;
			
			// aapt resource value: 0x7f03001e
			public const int LoginActivity = 2130903070;
			
			// aapt resource value: 0x7f03001f
			public const int LoginEmailFragment = 2130903071;
			
			// aapt resource value: 0x7f030020
			public const int LoginGoogleFragment = 2130903072;
			
			// aapt resource value: 0x7f030021
			public const int LoginGoogleListViewRow = 2130903073;
			
			// aapt resource value: 0x7f030022
			public const int LoginIntroFragment = 2130903074;
			
			// aapt resource value: 0x7f030023
			public const int LoginPinFragment = 2130903075;
			
			// aapt resource value: 0x7f030024
			public const int Main = 2130903076;
			
			// aapt resource value: 0x7f030025
			public const int main_chats_content = 2130903077;
			
			// aapt resource value: 0x7f030026
			public const int main_chats_thumb = 2130903078;
			
			// aapt resource value: 0x7f030027
			public const int main_side_menu = 2130903079;
			
			// aapt resource value: 0x7f030028
			public const int main_side_menu_directory_menu = 2130903080;
			
			// aapt resource value: 0x7f030029
			public const int menu_call = 2130903081;
			
			// aapt resource value: 0x7f03002a
			public const int new_conf_group_layout = 2130903082;
			
			// aapt resource value: 0x7f03002b
			public const int NuxActivity = 2130903083;
			
			// aapt resource value: 0x7f03002c
			public const int NuxInviteFragment = 2130903084;
			
			// aapt resource value: 0x7f03002d
			public const int NuxInviteListViewRow = 2130903085;
			
			// aapt resource value: 0x7f03002e
			public const int NuxWelcomeFragment = 2130903086;
			
			// aapt resource value: 0x7f03002f
			public const int picker = 2130903087;
			
			// aapt resource value: 0x7f030030
			public const int picker_employee_content = 2130903088;
			
			// aapt resource value: 0x7f030031
			public const int picker_group_content = 2130903089;
			
			// aapt resource value: 0x7f030032
			public const int picker_list_layout = 2130903090;
			
			// aapt resource value: 0x7f030033
			public const int profile_entry = 2130903091;
			
			// aapt resource value: 0x7f030034
			public const int profile_entry_add = 2130903092;
			
			// aapt resource value: 0x7f030035
			public const int profile_entry_logout = 2130903093;
			
			// aapt resource value: 0x7f030036
			public const int profile_entry_section_header = 2130903094;
			
			// aapt resource value: 0x7f030037
			public const int profile_layout = 2130903095;
			
			// aapt resource value: 0x7f030038
			public const int profile_spinner_dropdown_item = 2130903096;
			
			// aapt resource value: 0x7f030039
			public const int profile_spinner_item = 2130903097;
			
			// aapt resource value: 0x7f030067
			public const int prompt_dialog = 2130903143;
			
			// aapt resource value: 0x7f03003a
			public const int pstn_button = 2130903098;
			
			// aapt resource value: 0x7f03003b
			public const int side_menu = 2130903099;
			
			// aapt resource value: 0x7f03003c
			public const int signup_login = 2130903100;
			
			// aapt resource value: 0x7f03003d
			public const int slidingmenumain = 2130903101;
			
			// aapt resource value: 0x7f03003e
			public const int tokenizer_token = 2130903102;
			
			// aapt resource value: 0x7f030068
			public const int user_profile = 2130903144;
			
			// aapt resource value: 0x7f03003f
			public const int voip_banner = 2130903103;
			
			// aapt resource value: 0x7f030040
			public const int voip_call = 2130903104;
			
			// aapt resource value: 0x7f030041
			public const int voip_stat = 2130903105;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public class Menu
		{
			
			// aapt resource value: 0x7f0d0000
			public const int CallButtonContextMenu = 2131558400;
			
			// aapt resource value: 0x7f0d0001
			public const int employee_participant_dialog = 2131558401;
			
			static Menu()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu()
			{
			}
		}
		
		public class Raw
		{
			
			// aapt resource value: 0x7f060000
			public const int disconnected = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int dropped = 2131099649;
			
			// aapt resource value: 0x7f060002
			public const int incoming = 2131099650;
			
			// aapt resource value: 0x7f060003
			public const int notification = 2131099651;
			
			// aapt resource value: 0x7f060004
			public const int ringbacktone = 2131099652;
			
			// aapt resource value: 0x7f060005
			public const int US_ringback_tone = 2131099653;
			
			static Raw()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw()
			{
			}
		}
		
		public class String
		{
			
			// aapt resource value: 0x7f07001b
			public const int AdhocGroupCreationProgress = 2131165211;
			
			// aapt resource value: 0x7f07000c
			public const int AuthErrorLoginFailed = 2131165196;
			
			// aapt resource value: 0x7f07000d
			public const int AuthErrorNetworkError = 2131165197;
			
			// aapt resource value: 0x7f07000b
			public const int AuthErrorServicesNotInstalled = 2131165195;
			
			// aapt resource value: 0x7f07000a
			public const int AuthErrorTitle = 2131165194;
			
			// aapt resource value: 0x7f07000e
			public const int AuthErrorUnknownError = 2131165198;
			
			// aapt resource value: 0x7f070009
			public const int AuthInProgress = 2131165193;
			
			// aapt resource value: 0x7f070017
			public const int ButtonOk = 2131165207;
			
			// aapt resource value: 0x7f070019
			public const int ChatGroupCreationProgress = 2131165209;
			
			// aapt resource value: 0x7f070022
			public const int ChatRoomDefaultTitle = 2131165218;
			
			// aapt resource value: 0x7f070027
			public const int ChatUserInfoExternalUserStatus = 2131165223;
			
			// aapt resource value: 0x7f070026
			public const int ChatUserInfoNonUserStatus = 2131165222;
			
			// aapt resource value: 0x7f070025
			public const int ChatUserInfoNonUserTitle = 2131165221;
			
			// aapt resource value: 0x7f070024
			public const int ChatUserInfoSMSUserStatus = 2131165220;
			
			// aapt resource value: 0x7f070023
			public const int ChatUserInfoSMSUserTitle = 2131165219;
			
			// aapt resource value: 0x7f07001a
			public const int ConferenceGroupCreationProgress = 2131165210;
			
			// aapt resource value: 0x7f070028
			public const int ContactPickerDefaultTitle = 2131165224;
			
			// aapt resource value: 0x7f070029
			public const int ContactPickerResult = 2131165225;
			
			// aapt resource value: 0x7f07000f
			public const int DirectoryCallMenuTitle = 2131165199;
			
			// aapt resource value: 0x7f070018
			public const int EditProfileSaveProgress = 2131165208;
			
			// aapt resource value: 0x7f070006
			public const int FontBold = 2131165190;
			
			// aapt resource value: 0x7f070007
			public const int FontBoldCondensed = 2131165191;
			
			// aapt resource value: 0x7f070005
			public const int FontItalic = 2131165189;
			
			// aapt resource value: 0x7f070002
			public const int FontLight = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int FontRegular = 2131165187;
			
			// aapt resource value: 0x7f070004
			public const int FontRegularCondensed = 2131165188;
			
			// aapt resource value: 0x7f070001
			public const int FontUltraLight = 2131165185;
			
			// aapt resource value: 0x7f07001d
			public const int GroupAddMembers = 2131165213;
			
			// aapt resource value: 0x7f07001c
			public const int GroupEditMembers = 2131165212;
			
			// aapt resource value: 0x7f07001e
			public const int GroupJoin = 2131165214;
			
			// aapt resource value: 0x7f07001f
			public const int GroupLeave = 2131165215;
			
			// aapt resource value: 0x7f07002b
			public const int GroupMembershipMember = 2131165227;
			
			// aapt resource value: 0x7f07002a
			public const int GroupMembershipOwner = 2131165226;
			
			// aapt resource value: 0x7f070020
			public const int GroupRename = 2131165216;
			
			// aapt resource value: 0x7f070021
			public const int GroupSaveProgress = 2131165217;
			
			// aapt resource value: 0x7f070016
			public const int LoginCodeErrorBody = 2131165206;
			
			// aapt resource value: 0x7f070015
			public const int LoginCodeErrorTitle = 2131165205;
			
			// aapt resource value: 0x7f070010
			public const int LoginGoogleChooseEmail = 2131165200;
			
			// aapt resource value: 0x7f070011
			public const int LoginGoogleOtherEmailLink = 2131165201;
			
			// aapt resource value: 0x7f070012
			public const int LoginPinResend = 2131165202;
			
			// aapt resource value: 0x7f07002e
			public const int MainActionButton_Chat = 2131165230;
			
			// aapt resource value: 0x7f07002d
			public const int MainActionButton_Conference = 2131165229;
			
			// aapt resource value: 0x7f07002c
			public const int MainActionButton_Directory = 2131165228;
			
			// aapt resource value: 0x7f070008
			public const int Organizer_LabelText = 2131165192;
			
			// aapt resource value: 0x7f070038
			public const int RobotoBold = 2131165240;
			
			// aapt resource value: 0x7f070039
			public const int RobotoBoldCondensed = 2131165241;
			
			// aapt resource value: 0x7f07003a
			public const int RobotoCondensed = 2131165242;
			
			// aapt resource value: 0x7f07003b
			public const int RobotoItalic = 2131165243;
			
			// aapt resource value: 0x7f07003c
			public const int RobotoLight = 2131165244;
			
			// aapt resource value: 0x7f07003d
			public const int RobotoRegular = 2131165245;
			
			// aapt resource value: 0x7f07003e
			public const int RobotoUltraLight = 2131165246;
			
			// aapt resource value: 0x7f070014
			public const int WhitelistErrorBody = 2131165204;
			
			// aapt resource value: 0x7f070013
			public const int WhitelistErrorTitle = 2131165203;
			
			// aapt resource value: 0x7f07003f
			public const int conf_organizer = 2131165247;
			
			// aapt resource value: 0x7f070040
			public const int creating_chat_room = 2131165248;
			
			// aapt resource value: 0x7f070041
			public const int creating_group = 2131165249;
			
			// aapt resource value: 0x7f070042
			public const int creatinggroup = 2131165250;
			
			// aapt resource value: 0x7f070043
			public const int dial_number_title = 2131165251;
			
			// aapt resource value: 0x7f07002f
			public const int dialog_button_okay = 2131165231;
			
			// aapt resource value: 0x7f070044
			public const int inbox_action_call = 2131165252;
			
			// aapt resource value: 0x7f070045
			public const int inbox_action_chat = 2131165253;
			
			// aapt resource value: 0x7f070046
			public const int inbox_action_confcall = 2131165254;
			
			// aapt resource value: 0x7f070000
			public const int library_name = 2131165184;
			
			// aapt resource value: 0x7f070030
			public const int not_whitelisted_msg = 2131165232;
			
			// aapt resource value: 0x7f070031
			public const int not_whitelisted_title = 2131165233;
			
			// aapt resource value: 0x7f070047
			public const int profile_saving_spinner_text = 2131165255;
			
			// aapt resource value: 0x7f070048
			public const int progress_creating_group = 2131165256;
			
			// aapt resource value: 0x7f070032
			public const int sending = 2131165234;
			
			// aapt resource value: 0x7f070033
			public const int signup_failed = 2131165235;
			
			// aapt resource value: 0x7f070034
			public const int signup_failed_message = 2131165236;
			
			// aapt resource value: 0x7f070035
			public const int signup_failed_try_again = 2131165237;
			
			// aapt resource value: 0x7f070036
			public const int signup_verification_code_invalid = 2131165238;
			
			// aapt resource value: 0x7f070037
			public const int signup_verification_code_invalid_message = 2131165239;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
		
		public class Style
		{
			
			// aapt resource value: 0x7f0c0017
			public const int Theme_Quavotix = 2131492887;
			
			// aapt resource value: 0x7f0c0008
			public const int button_call = 2131492872;
			
			// aapt resource value: 0x7f0c0009
			public const int button_chat = 2131492873;
			
			// aapt resource value: 0x7f0c000e
			public const int button_green = 2131492878;
			
			// aapt resource value: 0x7f0c000a
			public const int button_main = 2131492874;
			
			// aapt resource value: 0x7f0c000b
			public const int button_main_blue = 2131492875;
			
			// aapt resource value: 0x7f0c0010
			public const int button_main_square = 2131492880;
			
			// aapt resource value: 0x7f0c0012
			public const int button_pstn = 2131492882;
			
			// aapt resource value: 0x7f0c000f
			public const int button_red = 2131492879;
			
			// aapt resource value: 0x7f0c000c
			public const int button_secondary = 2131492876;
			
			// aapt resource value: 0x7f0c0011
			public const int button_secondary_square = 2131492881;
			
			// aapt resource value: 0x7f0c000d
			public const int button_teal = 2131492877;
			
			// aapt resource value: 0x7f0c0015
			public const int chat_edit_text = 2131492885;
			
			// aapt resource value: 0x7f0c0013
			public const int edit_text = 2131492883;
			
			// aapt resource value: 0x7f0c0014
			public const int edit_text_white = 2131492884;
			
			// aapt resource value: 0x7f0c0001
			public const int font_h1 = 2131492865;
			
			// aapt resource value: 0x7f0c0002
			public const int font_h1_light = 2131492866;
			
			// aapt resource value: 0x7f0c0003
			public const int font_h2 = 2131492867;
			
			// aapt resource value: 0x7f0c0004
			public const int font_h2_light = 2131492868;
			
			// aapt resource value: 0x7f0c0005
			public const int font_h3 = 2131492869;
			
			// aapt resource value: 0x7f0c0006
			public const int font_h3_light = 2131492870;
			
			// aapt resource value: 0x7f0c0007
			public const int font_h4 = 2131492871;
			
			// aapt resource value: 0x7f0c0000
			public const int font_title_light = 2131492864;
			
			// aapt resource value: 0x7f0c0016
			public const int search_view = 2131492886;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
		
		public class Xml
		{
			
			// aapt resource value: 0x7f050000
			public const int searchable = 2131034112;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml()
			{
			}
		}
		
		public class Styleable
		{
			public static int[] SlidingMenu = new int[]
					{
						2130771968,
						2130771969,
						2130771970,
						2130771971,
						2130771972,
						2130771973,
						2130771974,
						2130771975,
						2130771976,
						2130771977,
						2130771978,
						2130771979,
						2130771980,
						2130771981};
			// aapt resource value: 3
			public const int SlidingMenu_behindOffset = 3;
			
			// aapt resource value: 5
			public const int SlidingMenu_behindScrollScale = 5;
			
			// aapt resource value: 4
			public const int SlidingMenu_behindWidth = 4;
			
			// aapt resource value: 11
			public const int SlidingMenu_fadeDegree = 11;
			
			// aapt resource value: 10
			public const int SlidingMenu_fadeEnabled = 10;
			
			// aapt resource value: 0
			public const int SlidingMenu_mode = 0;
			
			// aapt resource value: 13
			public const int SlidingMenu_selectorDrawable = 13;
			
			// aapt resource value: 12
			public const int SlidingMenu_selectorEnabled = 12;
			
			// aapt resource value: 8
			public const int SlidingMenu_shadowDrawable = 8;
			
			// aapt resource value: 9
			public const int SlidingMenu_shadowWidth = 9;
			
			// aapt resource value: 6
			public const int SlidingMenu_touchModeAbove = 6;
			
			// aapt resource value: 7
			public const int SlidingMenu_touchModeBehind = 7;
			
			// aapt resource value: 1
			public const int SlidingMenu_viewAbove = 1;
			
			// aapt resource value: 2
			public const int SlidingMenu_viewBehind = 2;
			
			static Styleable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Styleable()
			{
			}
		}
	}
}
#pragma warning restore 1591
