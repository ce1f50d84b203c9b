/*
 * Holds the numeric codes for streaming results, mouse-side function keys and swipe gestures. Most
 * values are implicit, so a member's code is its position counted from the last explicit value:
 * VncResultEnum from 0, StreamMouseFunctionKey from FK_Home at 3, and SwipeGesture from 1.
 * Converting between a member and its code is a plain cast with no lookup. Adding, removing or
 * reordering a member therefore renumbers everything after it.
 */
using Foundation;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// None is 0, so a default or unset field of this type reads as None rather than as a result.
    /// </summary>
    public enum VncResultEnum : int
    {
        None = 0,
        RecvImage, // = 1;
        StopVnc // = 2;
    }

    /// <summary>
    /// No underlying type is given, so members are int. Unknown is 0 and FK_Home jumps to 3,
    /// leaving 1 and 2 unnamed. Casting 1 or 2 yields a value that Enum.IsDefined rejects and that
    /// ToString prints as a number.
    /// </summary>
    public enum StreamMouseFunctionKey
    {
        Unknown,
        /// <summary>
        /// Every later member counts up by one from here, so a member's code is 3 plus its distance
        /// from FK_Home: FK_BACK is 4 and FK_EndCall is 6.
        /// </summary>
        FK_Home = 3,
        FK_BACK,
        FK_Call,
        FK_EndCall,
        /// <summary>
        /// The digit keys run from 7 to 16, so FK_0 + n gives digit n for n from 0 to 9. For
        /// example, FK_0 + 5 is FK_5 at 12.
        /// </summary>
        FK_0,
        FK_1,
        FK_2,
        FK_3,
        FK_4,
        FK_5,
        FK_6,
        FK_7,
        FK_8,
        FK_9,
        FK_Star,
        FK_Pound,
        FK_Up,
        FK_Down,
        FK_Left,
        FK_Right,
        FK_Center,
        FK_VoiceVolumn_Up,
        FK_VoiceVolumn_Down,
        FK_LockScreen,
        FK_Camera,
        FK_Clear,
        /// <summary>
        /// Letters run contiguously from 29 for FK_A to 54 for FK_Z, so FK_A + (c - 'A') maps an
        /// uppercase letter c to its key.
        /// </summary>
        FK_A,
        FK_B,
        FK_C,
        FK_D,
        FK_E,
        FK_F,
        FK_G,
        FK_H,
        FK_I,
        FK_J,
        FK_K,
        FK_L,
        FK_M,
        FK_N,
        FK_O,
        FK_P,
        FK_Q,
        FK_R,
        FK_S,
        FK_T,
        FK_U,
        FK_V,
        FK_W,
        FK_X,
        FK_Y,
        FK_Z,
        FK_Comma,
        FK_Period,
        FK_Alt_Left,
        FK_Alt_Right,
        FK_Shift_Left,
        FK_Shit_Right,
        FK_Tab,
        FK_Space,
        FK_Sym,
        FK_Explorer,
        FK_Envelope,
        /// <summary>
        /// FK_Enter is 66 and FK_Backspace is 67. Both values depend on every member above keeping
        /// its place.
        /// </summary>
        FK_Enter,
        FK_Backspace,
        FK_Grave,
        FK_Minus,
        FK_Equals,
        FK_Left_Bracket,
        FK_Right_Bracket,
        FK_Backslash,
        FK_Semicolon,
        FK_Apostrophe,
        FK_Slash,
        FK_AT,
        FK_Num,
        FK_HeadSethook,
        FK_Focus,
        FK_Plus,
        FK_Menu,
        FK_Notification,
        FK_Search,
        FK_Media_Play_Pause,
        FK_Media_Play_Stop,
        FK_Media_Next,
        FK_Media_Previous,
        FK_Media_Rewind,
        FK_Media_Fast_Forward,
        FK_Mute,
        FK_Page_Up,
        FK_Page_Down,
        FK_Pictsymbols,
        FK_Switch_Charset,
        FK_Button_A,
        FK_Button_B,
        FK_Button_C,
        FK_Button_X,
        FK_Button_Y,
        FK_Button_Z,
        FK_Button_L1,
        FK_Button_R1,
        FK_Button_L2,
        FK_Button_R2,
        FK_Button_Thumbl,
        FK_Button_Thumbr,
        FK_Button_Start,
        FK_Button_Select,
        FK_Button_Mode,
        FK_Escape,
        FK_Delete,
        FK_Ctrl_Left,
        FK_Ctrl_Right,
        FK_Caps_Lock,
        FK_Scroll_Lock,
        FK_Meta_Left,
        FK_Meta_Right,
        FK_Function,
        FK_SysRQ,
        FK_Break,
        FK_Move_Home,
        FK_Move_End,
        FK_Insert,
        FK_Forward,
        FK_Media_Play,
        FK_Media_Pause,
        FK_Media_Close,
        FK_Media_Eject,
        FK_Media_Record,
        /// <summary>
        /// Function keys run from 131 for FK_F1 to 142 for FK_F12 in one unbroken block.
        /// </summary>
        FK_F1,
        FK_F2,
        FK_F3,
        FK_F4,
        FK_F5,
        FK_F6,
        FK_F7,
        FK_F8,
        FK_F9,
        FK_F10,
        FK_F11,
        FK_F12,
        FK_Num_Lock,
        /// <summary>
        /// Numpad digits run from 144 for FK_NumPad_0 to 153 for FK_NumPad_9, directly after
        /// FK_Num_Lock at 143.
        /// </summary>
        FK_NumPad_0,
        FK_NumPad_1,
        FK_NumPad_2,
        FK_NumPad_3,
        FK_NumPad_4,
        FK_NumPad_5,
        FK_NumPad_6,
        FK_NumPad_7,
        FK_NumPad_8,
        FK_NumPad_9,
        FK_NumPad_Divide,
        FK_NumPad_Multiply,
        FK_NumPad_Subtract,
        FK_NumPad_Add,
        FK_NumPad_Dot,
        FK_NumPad_Comma,
        FK_NumPad_Enter,
        FK_NumPad_Equals,
        FK_NumPad_Left_Paren,
        FK_NumPad_Right_Paren,
        FK_Volume_Mute,
        FK_Info,
        FK_Channel_Up,
        FK_Channel_Down,
        FK_Zoom_In,
        FK_Zoom_Out,
        FK_TV,
        FK_Window,
        FK_Guide,
        FK_DVR,
        FK_BookMark,
        FK_Captions,
        FK_Settings,
        FK_TV_Power,
        FK_TV_Input,
        FK_STB_Power,
        FK_STB_Input,
        FK_AVR_Power,
        FK_AVR_Input,
        FK_Prog_Red,
        FK_Prog_Green,
        FK_Prog_Yellow,
        FK_Prog_Blue,
        FK_TaskList,
        /// <summary>
        /// The sixteen game buttons occupy 188 through 203.
        /// </summary>
        FK_Game_Button_1,
        FK_Game_Button_2,
        FK_Game_Button_3,
        FK_Game_Button_4,
        FK_Game_Button_5,
        FK_Game_Button_6,
        FK_Game_Button_7,
        FK_Game_Button_8,
        FK_Game_Button_9,
        FK_Game_Button_10,
        FK_Game_Button_11,
        FK_Game_Button_12,
        FK_Game_Button_13,
        FK_Game_Button_14,
        FK_Game_Button_15,
        FK_Game_Button_16,
        FK_Language_Switch,
        FK_Manner_Mode,
        FK_3D_Mode,
        FK_Contacts,
        FK_Calendar,
        FK_Music,
        FK_Calculator,
        FK_Zenkaku_Hankaku,
        FK_Eisu,
        FK_Muhenkan,
        FK_HENKAN,
        FK_KATAKANA_HIRAGANA,
        FK_YEN,
        FK_RO,
        FK_KANA,
        FK_ASSIST,
        FK_BRIGHTNESS_DOWN,
        FK_BRIGHTNESS_UP,
        FK_MEDIA_AUDIO_TRACK,
        FK_SLEEP,
        FK_WAKEUP,
        FK_PAIRING,
        FK_MEDIA_TOP_MENU,
        /// <summary>
        /// FK_11 and FK_12 are 227 and 228 and sit outside the digit run. FK_0 + 11 gives 18, which
        /// is FK_Pound, not FK_11.
        /// </summary>
        FK_11,
        FK_12,
        FK_LAST_CHANNEL,
        FK_TV_DATA_SERVICE,
        FK_VOICE_ASSIST,
        FK_TV_RADIO_SERVICE,
        FK_TV_TELETEXT,
        FK_TV_NUMBER_ENTRY,
        FK_TV_TERRESTRIAL_ANALOG,
        FK_TV_TERRESTRIAL_DIGITAL,
        FK_TV_SATELLITE,
        FK_TV_SATELLITE_BS,
        FK_TV_SATELLITE_CS,
        FK_TV_SATELLITE_SERVICE,
        FK_TV_NETWORK,
        FK_TV_ANTENNA_CABLE,
        FK_TV_INPUT_HDMI_1,
        FK_TV_INPUT_HDMI_2,
        FK_TV_INPUT_HDMI_3,
        FK_TV_INPUT_HDMI_4,
        FK_TV_INPUT_COMPOSITE_1,
        FK_TV_INPUT_COMPOSITE_2,
        FK_TV_INPUT_COMPONENT_1,
        FK_TV_INPUT_COMPONENT_2,
        FK_TV_INPUT_VGA_1,
        FK_TV_AUDIO_DESCRIPTION,
        FK_TV_AUDIO_DESCRIPTION_MIX_UP,
        FK_TV_AUDIO_DESCRIPTION_MIX_DOWN,
        FK_TV_ZOOM_MODE,
        FK_TV_CONTENTS_MENU,
        FK_TV_MEDIA_CONTEXT_MENU,
        FK_TV_TIMER_PROGRAMMING,
        FK_HELP,
        FK_NAVIGATE_PREVIOUS,
        FK_NAVIGATE_NEXT,
        FK_NAVIGATE_IN,
        FK_NAVIGATE_OUT,
        FK_STEM_PRIMARY,
        FK_STEM_1,
        FK_STEM_2,
        FK_STEM_3,
        FK_DPAD_UP_LEFT,
        FK_DPAD_DOWN_LEFT,
        FK_DPAD_UP_RIGHT,
        FK_DPAD_DOWN_RIGHT,
        FK_MEDIA_SKIP_FORWARD,
        /// <summary>
        /// FK_MEDIA_SKIP_BACKWARD is 273. The commented members below continue from 274 up to
        /// FK_PROFILE_SWITCH at 288.
        /// </summary>
        FK_MEDIA_SKIP_BACKWARD,

        // Step forward media, approximately 30s.
        FK_MEDIA_STEP_FORWARD,

        // Step backward media, approximately 30s.
        FK_MEDIA_STEP_BACKWARD,

        // put the soft keyboard to sleep
        FK_SOFT_SLEEP,

        // cut key
        FK_CUT,
        // copy key
        FK_COPY,
        // paste key
        FK_PASTE,

        // move cusor up
        FK_SYSTEM_NAVIGATION_UP,
        // move cusor down
        FK_SYSTEM_NAVIGATION_DOWN,
        // move cusor left
        FK_SYSTEM_NAVIGATION_LEFT,
        // move cusor right
        FK_SYSTEM_NAVIGATION_RIGHT,

        // show all applications
        FK_ALL_APPS,

        // refresh the view
        FK_REFRESH,

        // thumbs up
        FK_THUMBS_UP,
        // thumbsdown
        FK_THUMBS_DOWN,

        // switch the profile
        FK_PROFILE_SWITCH
    }

    /// <summary>
    /// Both gestures are explicit at 1 and 2, so default(SwipeGesture) is 0, which names no
    /// gesture.
    /// </summary>
    public enum SwipeGesture
    {
        ScrollScreenDown = 1,
        ScrollScreenUp = 2
    }
}
