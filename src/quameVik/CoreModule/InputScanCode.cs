/*
 * Builds keyboard lookup tables once, the first time the class is used: a list of fourteen key
 * values, a dictionary that maps key values to themselves, and a switch that turns a Windows Forms
 * Keys value into a scan code. The static constructor creates both collections and fills them
 * before any public member can be reached. GetScanCode does not touch either collection. It
 * reports keys it cannot map through the shared logger and returns 0 for them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using quameVik.CoreFoundation;

namespace quameVik.CoreModule
{
	public class InputScanCode
	{
		/// <summary>
		/// Filled only by InitExtendKeys. Because it is a List, a membership check through
		/// ExtendKeys is a linear scan over its fourteen entries.
		/// </summary>
		private static List<int> extendKeys;

		/// <summary>
		/// Every entry maps a value to itself, so a lookup only tells whether the value is present
		/// and gives it back unchanged.
		/// </summary>
		private static Dictionary<int, int> mapKeys;

		/// <summary>
		/// Returns the live list rather than a copy, so a caller that adds or removes entries
		/// changes it for every other user of the class.
		/// </summary>
		public static List<int> ExtendKeys => extendKeys;

		/// <summary>
		/// Exposes the same mutable dictionary instance that InitMapKeys fills, not a snapshot of
		/// it.
		/// </summary>
		public static Dictionary<int, int> MapKeys => mapKeys;

		private static void InitExtendKeys()
		{
			extendKeys.Add(163);
			extendKeys.Add(165);
			extendKeys.Add(13);
			extendKeys.Add(111);
			extendKeys.Add(36);
			extendKeys.Add(33);
			extendKeys.Add(34);
			extendKeys.Add(35);
			extendKeys.Add(45);
			extendKeys.Add(46);
			extendKeys.Add(37);
			extendKeys.Add(39);
			extendKeys.Add(38);
			extendKeys.Add(40);
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated key. One try surrounds every Add, so a duplicate
		/// stops the fill at that point and leaves all later entries out. The error then reaches
		/// only the console, and initialization carries on as if it had succeeded.
		/// </summary>
		private static void InitMapKeys()
		{
			try
			{
				mapKeys.Add(1, 1);
				mapKeys.Add(2, 2);
				mapKeys.Add(3, 3);
				mapKeys.Add(4, 4);
				mapKeys.Add(5, 5);
				mapKeys.Add(6, 6);
				mapKeys.Add(8, 8);
				mapKeys.Add(9, 9);
				mapKeys.Add(12, 12);
				mapKeys.Add(13, 13);
				mapKeys.Add(16, 16);
				mapKeys.Add(17, 17);
				mapKeys.Add(18, 18);
				mapKeys.Add(19, 19);
				mapKeys.Add(20, 20);
				mapKeys.Add(21, 21);
				mapKeys.Add(23, 23);
				mapKeys.Add(24, 24);
				mapKeys.Add(25, 25);
				mapKeys.Add(27, 27);
				mapKeys.Add(28, 28);
				mapKeys.Add(29, 29);
				mapKeys.Add(30, 30);
				mapKeys.Add(31, 31);
				mapKeys.Add(32, 32);
				mapKeys.Add(33, 33);
				mapKeys.Add(34, 34);
				mapKeys.Add(35, 35);
				mapKeys.Add(36, 36);
				mapKeys.Add(37, 37);
				mapKeys.Add(38, 38);
				mapKeys.Add(39, 39);
				mapKeys.Add(40, 40);
				mapKeys.Add(41, 41);
				mapKeys.Add(42, 42);
				mapKeys.Add(43, 43);
				mapKeys.Add(44, 44);
				mapKeys.Add(45, 45);
				mapKeys.Add(46, 46);
				mapKeys.Add(47, 47);
				mapKeys.Add(91, 91);
				mapKeys.Add(92, 92);
				mapKeys.Add(93, 93);
				mapKeys.Add(95, 95);
				mapKeys.Add(96, 96);
				mapKeys.Add(97, 97);
				mapKeys.Add(98, 98);
				mapKeys.Add(99, 99);
				mapKeys.Add(100, 100);
				mapKeys.Add(101, 101);
				mapKeys.Add(102, 102);
				mapKeys.Add(103, 103);
				mapKeys.Add(104, 104);
				mapKeys.Add(105, 105);
				mapKeys.Add(106, 106);
				mapKeys.Add(107, 107);
				mapKeys.Add(108, 108);
				mapKeys.Add(109, 109);
				mapKeys.Add(110, 110);
				mapKeys.Add(111, 111);
				mapKeys.Add(112, 112);
				mapKeys.Add(113, 113);
				mapKeys.Add(114, 114);
				mapKeys.Add(115, 115);
				mapKeys.Add(116, 116);
				mapKeys.Add(117, 117);
				mapKeys.Add(118, 118);
				mapKeys.Add(119, 119);
				mapKeys.Add(120, 120);
				mapKeys.Add(121, 121);
				mapKeys.Add(122, 122);
				mapKeys.Add(123, 123);
				mapKeys.Add(124, 124);
				mapKeys.Add(125, 125);
				mapKeys.Add(126, 126);
				mapKeys.Add(127, 127);
				mapKeys.Add(128, 128);
				mapKeys.Add(129, 129);
				mapKeys.Add(130, 130);
				mapKeys.Add(131, 131);
				mapKeys.Add(132, 132);
				mapKeys.Add(133, 133);
				mapKeys.Add(134, 134);
				mapKeys.Add(135, 135);
				mapKeys.Add(144, 144);
				mapKeys.Add(145, 145);
				mapKeys.Add(160, 160);
				mapKeys.Add(161, 161);
				mapKeys.Add(162, 162);
				mapKeys.Add(163, 163);
				mapKeys.Add(164, 164);
				mapKeys.Add(165, 165);
				mapKeys.Add(166, 166);
				mapKeys.Add(167, 167);
				mapKeys.Add(168, 168);
				mapKeys.Add(169, 169);
				mapKeys.Add(170, 170);
				mapKeys.Add(171, 171);
				mapKeys.Add(172, 172);
				mapKeys.Add(173, 173);
				mapKeys.Add(174, 174);
				mapKeys.Add(175, 175);
				mapKeys.Add(176, 176);
				mapKeys.Add(177, 177);
				mapKeys.Add(178, 178);
				mapKeys.Add(179, 179);
				mapKeys.Add(180, 180);
				mapKeys.Add(181, 181);
				mapKeys.Add(182, 182);
				mapKeys.Add(183, 183);
				mapKeys.Add(186, 186);
				mapKeys.Add(187, 187);
				mapKeys.Add(188, 188);
				mapKeys.Add(189, 189);
				mapKeys.Add(190, 190);
				mapKeys.Add(191, 191);
				mapKeys.Add(192, 192);
				mapKeys.Add(219, 219);
				mapKeys.Add(220, 220);
				mapKeys.Add(221, 221);
				mapKeys.Add(222, 222);
				mapKeys.Add(223, 223);
				mapKeys.Add(226, 226);
				mapKeys.Add(229, 229);
				mapKeys.Add(246, 246);
				mapKeys.Add(247, 247);
				mapKeys.Add(248, 248);
				mapKeys.Add(249, 249);
				mapKeys.Add(250, 250);
				mapKeys.Add(251, 251);
				mapKeys.Add(252, 252);
				mapKeys.Add(253, 253);
				mapKeys.Add(254, 254);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Runs once, before the first use of any static member. The collections must be created
		/// before the Init calls, because those methods add to the fields without checking for
		/// null.
		/// </summary>
		static InputScanCode()
		{
			extendKeys = new List<int>();
			mapKeys = new Dictionary<int, int>();
			InitExtendKeys();
			InitMapKeys();
		}

		/// <summary>
		/// Maps a Keys value to its scan code through a fixed switch. Keys that share a physical
		/// key share a code: Keys.Alt, Keys.Menu and Keys.LMenu all give 56, and Keys.ShiftKey
		/// gives the same 42 as Keys.LShiftKey.
		/// </summary>
		public static uint GetScanCode(Keys keyCode)
		{
			// Only bare key values match. A value carrying modifier bits, such as Keys.A |
			// Keys.Shift, falls to the default arm and yields 0. Several results do not fit in a
			// byte, for example 57435 for Keys.LWin and 14753093 for Keys.Pause, so callers need
			// the full uint.
			uint scanCode = keyCode switch
			{
				Keys.A => 30u, 
				Keys.B => 48u, 
				Keys.C => 46u, 
				Keys.D => 32u, 
				Keys.E => 18u, 
				Keys.F => 33u, 
				Keys.G => 34u, 
				Keys.H => 35u, 
				Keys.I => 23u, 
				Keys.J => 36u, 
				Keys.K => 37u, 
				Keys.L => 38u, 
				Keys.M => 50u, 
				Keys.N => 49u, 
				Keys.O => 24u, 
				Keys.P => 25u, 
				Keys.Q => 16u, 
				Keys.R => 19u, 
				Keys.S => 31u, 
				Keys.T => 20u, 
				Keys.U => 22u, 
				Keys.V => 47u, 
				Keys.W => 17u, 
				Keys.X => 45u, 
				Keys.Y => 21u, 
				Keys.Z => 44u, 
				Keys.D0 => 11u, 
				Keys.D1 => 2u, 
				Keys.D2 => 3u, 
				Keys.D3 => 4u, 
				Keys.D4 => 5u, 
				Keys.D5 => 6u, 
				Keys.D6 => 7u, 
				Keys.D7 => 8u, 
				Keys.D8 => 9u, 
				Keys.D9 => 10u, 
				Keys.Oem3 => 41u, 
				Keys.OemMinus => 12u, 
				Keys.Oemplus => 13u, 
				Keys.Oem5 => 43u, 
				Keys.Back => 14u, 
				Keys.Space => 57u, 
				Keys.Tab => 15u, 
				Keys.Capital => 58u, 
				Keys.LShiftKey => 42u, 
				Keys.LControlKey => 29u, 
				Keys.LWin => 57435u, 
				Keys.RShiftKey => 54u, 
				Keys.RControlKey => 57373u, 
				Keys.RWin => 57436u, 
				Keys.Apps => 57437u, 
				Keys.Enter => 28u, 
				Keys.Escape => 1u, 
				Keys.Alt => 56u, 
				Keys.Menu => 56u, 
				Keys.LMenu => 56u, 
				Keys.RMenu => 57400u, 
				Keys.ShiftKey => 42u, 
				Keys.ControlKey => 29u, 
				Keys.F1 => 59u, 
				Keys.F2 => 60u, 
				Keys.F3 => 61u, 
				Keys.F4 => 62u, 
				Keys.F5 => 63u, 
				Keys.F6 => 64u, 
				Keys.F7 => 65u, 
				Keys.F8 => 66u, 
				Keys.F9 => 67u, 
				Keys.F10 => 68u, 
				Keys.F11 => 87u, 
				Keys.F12 => 88u, 
				Keys.PrintScreen => 57399u, 
				Keys.Scroll => 70u, 
				Keys.Pause => 14753093u, 
				Keys.Oem4 => 26u, 
				Keys.Insert => 57426u, 
				Keys.Home => 57415u, 
				Keys.PageUp => 57417u, 
				Keys.Delete => 57427u, 
				Keys.End => 57423u, 
				Keys.Next => 57425u, 
				Keys.Up => 57416u, 
				Keys.Left => 57419u, 
				Keys.Down => 57424u, 
				Keys.Right => 57421u, 
				Keys.NumLock => 69u, 
				Keys.Divide => 57397u, 
				Keys.Multiply => 55u, 
				Keys.Subtract => 74u, 
				Keys.Add => 78u, 
				Keys.Decimal => 83u, 
				Keys.NumPad0 => 82u, 
				Keys.NumPad1 => 79u, 
				Keys.NumPad2 => 80u, 
				Keys.NumPad3 => 81u, 
				Keys.NumPad4 => 75u, 
				Keys.NumPad5 => 76u, 
				Keys.NumPad6 => 77u, 
				Keys.NumPad7 => 71u, 
				Keys.NumPad8 => 72u, 
				Keys.NumPad9 => 73u, 
				Keys.Oem6 => 27u, 
				Keys.Oem1 => 39u, 
				Keys.Oem7 => 40u, 
				Keys.Oemcomma => 51u, 
				Keys.OemPeriod => 52u, 
				Keys.Oem2 => 53u, 
				_ => 0u, 
			};
			// Zero marks a key with no mapping. The key is logged in the message, but 0 is still
			// returned, so callers must test for 0 themselves.
			if (scanCode == 0u)
			{
				Common.LogException(string.Format(Common.GetString(50830), keyCode), Common.GetString(50892));
			}
			return scanCode;
		}
	}
}
