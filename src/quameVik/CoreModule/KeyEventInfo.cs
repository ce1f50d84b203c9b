/*
 * Plain holder of public fields with no logic; the empty constructor leaves every field at its
 * type's default value.
 */
using System;
using quameVik.CoreModule;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quameVik.CoreModule
{
	internal class KeyEventInfo
	{
		public uint Code;

		public ushort VirtualKey;

		public ushort ScanCode;

		public ushort Flags;

		public ushort Modifiers;

		public string Text;

		public KeyCode Key;

		public KeyEventInfo()
		{
		}
	}
}
