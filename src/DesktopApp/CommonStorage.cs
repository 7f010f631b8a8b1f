/*
 * Copies printer page settings and search/replace dialog options to and from a SettingStore, each
 * pair of methods working on the node that AddPath gives for strPath. The load methods fall back
 * to defaults for any missing key, and the save methods clear that node's children before writing,
 * so the node keeps only the keys written by the last save.
 */
using System;
using System.Drawing.Printing;
using GalroRo.Interior.Forms.Dialogs;
using GalroRo.Interior.Settings;
using GalroRo.Interior.SettingsSpecialised;

namespace GalroRo.Interior.DesktopApp
{
    public class CommonStorage
    {
        public static void Printing_LoadSettings(SettingStore ssSettings, string strPath, PrintDocument pdTarget)
        {
            Setting sCurent = ssSettings.AddPath(strPath);

            // Margins are in hundredths of an inch, so the defaults are 1.5 inches top and bottom
            // and 1 inch at the sides.
            pdTarget.DefaultPageSettings.Margins.Top = sCurent.GetValue("Margins\\Top", 150);
            pdTarget.DefaultPageSettings.Margins.Bottom = sCurent.GetValue("Margins\\Bottom", 150);
            pdTarget.DefaultPageSettings.Margins.Left = sCurent.GetValue("Margins\\Left", 100);
            pdTarget.DefaultPageSettings.Margins.Right = sCurent.GetValue("Margins\\Right", 100);
            pdTarget.DefaultPageSettings.Landscape = sCurent.GetValue("Landscape", false);
            
            // Paper source and size are stored by name and matched against the printer's current
            // lists; a name the printer no longer offers leaves the document's existing choice
            // untouched. A missing key defaults to the printer's own default name.
            string strTemp = sCurent.GetValue("PaperSource", pdTarget.PrinterSettings.DefaultPageSettings.PaperSource.SourceName);
            for (int iCounter = 0; iCounter < pdTarget.PrinterSettings.PaperSources.Count; iCounter++) {
                if (pdTarget.PrinterSettings.PaperSources[iCounter].SourceName == strTemp) {
                    pdTarget.DefaultPageSettings.PaperSource = pdTarget.PrinterSettings.PaperSources[iCounter];
                    break;
                }
            }

            strTemp = sCurent.GetValue("PaperSize", pdTarget.PrinterSettings.DefaultPageSettings.PaperSize.PaperName);
            for (int iCounter = 0; iCounter < pdTarget.PrinterSettings.PaperSizes.Count; iCounter++) {
                if (pdTarget.PrinterSettings.PaperSizes[iCounter].PaperName == strTemp) {
                    pdTarget.DefaultPageSettings.PaperSize = pdTarget.PrinterSettings.PaperSizes[iCounter];
                    break;
                }
            }
        }
    
        public static void Printing_SaveSettings(SettingStore ssSettings, string strPath, PrintDocument pdSource)
        {
            Setting sCurent = ssSettings.AddPath(strPath);

            sCurent.Children.Clear();

            sCurent["Margins\\Top"] = pdSource.DefaultPageSettings.Margins.Top;
            sCurent["Margins\\Bottom"] = pdSource.DefaultPageSettings.Margins.Bottom;
            sCurent["Margins\\Left"] = pdSource.DefaultPageSettings.Margins.Left;
            sCurent["Margins\\Right"] = pdSource.DefaultPageSettings.Margins.Right;
            sCurent["Landscape"] = pdSource.DefaultPageSettings.Landscape;
            sCurent["PaperSource"] = pdSource.DefaultPageSettings.PaperSource.SourceName;
            sCurent["PaperSize"] = pdSource.DefaultPageSettings.PaperSize.PaperName;
        }


        public static void SearchReplace_LoadSettings(SettingStore ssSettings, string strPath, SearchReplace srdSearchReplace, bool bIncReplace)
        {   Setting sCurent = ssSettings.AddPath(strPath);

            // The MRU entries are stored one per line, as '\0' cannot stand in an XML file.
            srdSearchReplace.FindWhatMRU = String.Join("\0", sCurent.StringArrayRead("FindWhatMRU", '\n'));

            // Without the replace option the ReplaceWithMRU property is left as it was.
            if (bIncReplace == true) {
                srdSearchReplace.ReplaceWithMRU = String.Join("\0", sCurent.StringArrayRead("ReplaceWithMRU", '\n'));
            }

            srdSearchReplace.WholeWordOnly = sCurent.GetValue("WholeWordOnly", false);
            srdSearchReplace.MatchCase = sCurent.GetValue("MatchCase", false);
            srdSearchReplace.SearchMeathod = sCurent.GetValue("Meathod", SearchReplace.Meathod.Normal);
        }

        public static void SearchReplace_SaveSettings(SettingStore ssSettings, string strPath, SearchReplace srdSearchReplace, bool bIncReplace)
        {
            Setting sCurent = ssSettings.AddPath(strPath);

            // Because of this clear, saving with bIncReplace false removes any ReplaceWithMRU
            // entry an earlier save stored at this path.
            sCurent.Children.Clear();

            // The in-memory MRU lists separate entries with '\0'; splitting on it gives one array
            // element per entry for StringArrayWrite, the reverse of the join in the load method.
            sCurent.StringArrayWrite("FindWhatMRU", srdSearchReplace.FindWhatMRU.Split('\0'), '\n');

            if (bIncReplace == true) {
                sCurent.StringArrayWrite("ReplaceWithMRU", srdSearchReplace.ReplaceWithMRU.Split('\0'), '\n');
            }

            sCurent["WholeWordOnly"] = srdSearchReplace.WholeWordOnly;
            sCurent["MatchCase"] = srdSearchReplace.MatchCase;
            sCurent["Meathod"] = srdSearchReplace.SearchMeathod;
        }
    }
}
