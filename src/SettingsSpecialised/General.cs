using System;
using System.Text;
using GalroRo.Interior.Settings;

namespace GalroRo.Interior.SettingsSpecialised
	{
		/// <summary>
		/// Specialised settings support
		/// </summary>
		public static class General
			{
				/// <summary>
				/// Write a string array to the setting store
				/// </summary>
				/// <param name="ssSettings">Setting branch to write to</param>
				/// <param name="strName">Name to write at</param>
				/// <param name="astrValue">Array to write</param>
				/// <param name="cSeperator">String seperator to use between elements</param>
				public static void StringArrayWrite(this Setting ssSettings, string strName, string[] astrValue, Char cSeperator)
					{
						StringBuilder sbPack = new StringBuilder();

						// An empty array stores an empty string.
						for (int intCount = 0; intCount < astrValue.Length; intCount++)
							{
								if (intCount > 0)
									{
										sbPack.Append(cSeperator);
									}

								sbPack.Append(astrValue[intCount]);
							}

						// Elements containing the separator are not escaped, so they split into
						// extra items on read.
						ssSettings[strName] = sbPack.ToString();
					}

				/// <summary>
				/// Read a seperated string array from a setting store
				/// </summary>
				/// <param name="ssSettings">Setting branch to read from</param>
				/// <param name="strName">Name to read</param>
				/// <param name="cSeperator">String seperator the value was written with</param>
				/// <returns>Unpacked string array</returns>
				public static string[] StringArrayRead(this Setting ssSettings, string strName, char cSeperator)
					{
						// A missing value reads as one empty string, not an empty array, because
						// Split of "" gives one element.
						return ssSettings.GetValue<String>(strName, String.Empty).Split(cSeperator);
					}
			}
	}
