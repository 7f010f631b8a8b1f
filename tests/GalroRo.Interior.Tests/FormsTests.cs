/*
 * Drives the Windows Forms helpers on real forms and checks their output. It covers the search
 * settings' regular expressions and dialog, the multi-document action dialog, the numeric text
 * box's key filter, title bar painting, the property table inside a PropertyGrid, list entries and
 * comparers, the control tree helpers, the HTML clipboard format, cross-thread SetText, and saving
 * page setup and search options through a SettingStore. The Forms collection has parallelization
 * disabled, so these window-creating facts do not run alongside other test collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using GalroRo.Interior.DesktopApp;
using GalroRo.Interior.Forms.Controls;
using GalroRo.Interior.Forms.Dialogs;
using GalroRo.Interior.Forms.Windows;
using GalroRo.Interior.Settings;
using Xunit;

namespace GalroRo.Interior.Tests
{
	[CollectionDefinition( "Forms", DisableParallelization = true )]
	public class FormsCollection { }

	[Collection( "Forms" )]
	public class FormsTests
	{
		/// <summary>
		/// Searches the whole subtree by name and requires exactly one match. Single throws when
		/// there are none or several, which fails the test at the lookup.
		/// </summary>
		private static T Find<T>( Control cntrlRoot, string strName ) where T : Control
		{
			return (T)cntrlRoot.Controls.Find( strName, true ).Single();
		}

		[Fact]
		public void SearchRegexFollowsTheSettings()
		{
			// With default settings the expression ignores case, so cat finds CAT.
			SearchReplace srSearch = new SearchReplace { FindWhat = "cat" };
			Assert.Matches( srSearch.GetSearchRegex(), "a CAT" );
			srSearch.WholeWordOnly = true;
			// Whole word only rejects cat inside concat but accepts it before punctuation.
			Assert.DoesNotMatch( srSearch.GetSearchRegex(), "concat" );
			Assert.Matches( srSearch.GetSearchRegex(), "a cat." );
			srSearch.FindWhat = "New";
			srSearch.MatchCase = true;
			Assert.DoesNotMatch( srSearch.GetSearchRegex(), "new" );
			Assert.Matches( srSearch.GetSearchRegex(), "New" );
			// Searching up is expected to produce a right-to-left expression.
			srSearch.SearchDirection = SearchReplace.Direction.Up;
			Assert.True( srSearch.GetSearchRegex().RightToLeft );

			// In wildcard mode, c?t* is expected to match CUTS at the start of the middle line but
			// not cut after "a ", so the pattern is tied to a line start and ignores case.
			srSearch = new SearchReplace { SearchMeathod = SearchReplace.Meathod.WildCard, FindWhat = "c?t*" };
			Assert.Matches( srSearch.GetSearchRegex(), "first\nCUTS here\nlast" );
			Assert.DoesNotMatch( srSearch.GetSearchRegex(), "a cut" );

			// In regex mode FindWhat is used as written and still ignores case. ReplaceWithExp
			// turns the two characters \t of ReplaceWith into a real tab.
			srSearch = new SearchReplace { SearchMeathod = SearchReplace.Meathod.RegEx, FindWhat = @"b\d+", ReplaceWith = @"x\ty" };
			Assert.Equal( "B12", srSearch.GetSearchRegex().Match( "a B12 c" ).Value );
			Assert.Equal( "x\ty", srSearch.ReplaceWithExp );
			// An unbalanced parenthesis is expected to surface as FindExpressionException.
			srSearch.FindWhat = "(open";
			Assert.Throws<SearchReplace.FindExpressionException>( () => srSearch.GetSearchRegex() );
		}

		[Fact]
		public void SearchDialogShowsSettingsAndRaisesFindNext()
		{
			using( Form frmOwner = new Form() )
			{
				frmOwner.Show();
				// The history is a NUL-separated list: the first entry becomes the combo's text
				// and every entry fills its list.
				SearchReplace srSearch = new SearchReplace { ReplaceEnabled = true, FindWhatMRU = "alpha\0beta", MatchCase = true };
				List<string> lstFound = new List<string>();
				int intClosed = 0;
				srSearch.SearchAction += ( objSender, e ) => lstFound.Add( e.SearchAction + " " + srSearch.FindWhat );
				srSearch.DialogClosed += ( objSender, e ) => intClosed++;
				srSearch.Show( frmOwner );
				Assert.True( srSearch.IsDialogVisible() );
				Form frmDialog = frmOwner.OwnedForms.Single();
				ComboBox cbFind = Find<ComboBox>( frmDialog, "cbFindWhat" );
				Assert.Equal( "alpha", cbFind.Text );
				Assert.Equal( new object[] { "alpha", "beta" }, cbFind.Items.Cast<object>().ToArray() );
				Assert.True( Find<CheckBox>( frmDialog, "cbMatchCase" ).Checked );

				Button btnFind = Find<Button>( frmDialog, "btnFindNext" );
				// Find Next is enabled only while there is text to search for.
				cbFind.Text = "";
				Assert.False( btnFind.Enabled );
				cbFind.Text = "gamma";
				Assert.True( btnFind.Enabled );
				btnFind.PerformClick();
				Assert.Equal( new[] { "FindNext gamma" }, lstFound.ToArray() );
				// The searched term goes to the front of the history.
				Assert.Equal( "gamma\0alpha\0beta", srSearch.FindWhatMRU );

				// Hiding the dialog raises DialogClosed exactly once.
				srSearch.Hide();
				Assert.Equal( 1, intClosed );
				Assert.False( srSearch.IsDialogVisible() );
			}
		}

		private class Document
		{
			public string Name { get; set; }
			public Document Folder { get; set; }
		}

		/// <summary>
		/// Shows the dialog modally with two documents in one folder. Once it is shown, it
		/// optionally unchecks the first row and clicks the named button, which closes it. Returns
		/// the names of the documents chosen, with the dialog result in drResult.
		/// </summary>
		private static object[] RunDialog( string strButton, bool bUncheckFirst, out DialogResult drResult )
		{
			Document docRoot = new Document { Name = "root" };
			Document[] adocDocuments = { new Document { Name = "b.txt", Folder = docRoot }, new Document { Name = "a.txt", Folder = docRoot } };
			using( MultiDocumentAction_Dialog mdadDialog = new MultiDocumentAction_Dialog() )
			{
				mdadDialog.ActionVerb = "Save";
				mdadDialog.Message = "Save the changed documents?";
				mdadDialog.AddColumn( "Name", "Name" );
				// The member path Folder.Name reaches a nested property. Rows come out sorted,
				// a.txt before b.txt, although they were added the other way round.
				mdadDialog.AddColumn( "Folder", "Folder.Name" );
				mdadDialog.AddDocuments( adocDocuments );
				mdadDialog.Shown += ( objSender, e ) =>
				{
					ListView lvDocuments = Find<ListView>( mdadDialog, "lvDocuments" );
					Assert.Equal( new[] { "a.txt root", "b.txt root" }, lvDocuments.Items.Cast<ListViewItem>().Select( lvi => lvi.Text + " " + lvi.SubItems[1].Text ).ToArray() );
					if( bUncheckFirst ) lvDocuments.Items[0].Checked = false;
					Find<Button>( mdadDialog, strButton ).PerformClick();
				};
				drResult = mdadDialog.ShowDialog();
				// The act-all caption is built from ActionVerb.
				Assert.Equal( "Save All", Find<Button>( mdadDialog, "btnActAll" ).Text );
				return mdadDialog.GetActionDocuments().Select( obj => ( (Document)obj ).Name ).ToArray();
			}
		}

		[Fact]
		public void MultiDocumentDialogReportsTheChosenDocuments()
		{
			DialogResult drResult;
			// Unchecking a.txt and acting on the selection leaves only b.txt, while acting on all
			// ignores the check boxes.
			Assert.Equal( new[] { "b.txt" }, RunDialog( "btnActSelected", true, out drResult ) );
			Assert.Equal( DialogResult.Yes, drResult );
			Assert.Equal( new[] { "a.txt", "b.txt" }, RunDialog( "btnActAll", true, out drResult ) );
			Assert.Equal( DialogResult.Yes, drResult );
			// None and Cancel are checked only for their dialog results.
			RunDialog( "btnActNone", false, out drResult );
			Assert.Equal( DialogResult.No, drResult );
			RunDialog( "btnCancel", false, out drResult );
			Assert.Equal( DialogResult.Cancel, drResult );
		}

		/// <summary>
		/// Sends one character through OnKeyPress, as typing would, and reports whether the box
		/// marked it handled, that is, refused it.
		/// </summary>
		private class KeyBox : NumericTextBox
		{
			public bool Refuses( char cKey )
			{
				KeyPressEventArgs kpeArgs = new KeyPressEventArgs( cKey );
				OnKeyPress( kpeArgs );
				return kpeArgs.Handled;
			}
		}

		[Fact]
		public void NumericTextBoxFiltersKeys()
		{
			using( KeyBox kbBox = new KeyBox() )
			{
				// By default digits and backspace pass, while letters, minus and point are
				// refused.
				Assert.False( kbBox.Refuses( '7' ) );
				Assert.False( kbBox.Refuses( '\b' ) );
				Assert.True( kbBox.Refuses( 'x' ) );
				Assert.True( kbBox.Refuses( '-' ) );
				Assert.True( kbBox.Refuses( '.' ) );
				kbBox.AllowNegative = true;
				kbBox.AllowDecimal = true;
				Assert.False( kbBox.Refuses( '-' ) );
				// With the caret after the existing point, a second point is let through, but the
				// old point is removed. The text becomes 15 and the caret moves back from 3 to 2.
				kbBox.Text = "1.5";
				kbBox.SelectionStart = 3;
				Assert.False( kbBox.Refuses( '.' ) );
				Assert.Equal( "15", kbBox.Text );
				Assert.Equal( 2, kbBox.SelectionStart );
				// A negative value is shown in red. Pressing minus again is refused, yet it
				// removes the sign, turning -5 into 5 and the colour back to black.
				kbBox.Text = "-5";
				Assert.Equal( Color.Red, kbBox.ForeColor );
				Assert.True( kbBox.Refuses( '-' ) );
				Assert.Equal( "5", kbBox.Text );
				Assert.Equal( Color.Black, kbBox.ForeColor );
			}
		}

		/// <summary>
		/// Sizes the control to 200 by 40 and renders it into a bitmap of the same size.
		/// </summary>
		private static Bitmap Draw( Control cntrlBar )
		{
			cntrlBar.Size = new Size( 200, 40 );
			Bitmap bmpOut = new Bitmap( 200, 40 );
			cntrlBar.DrawToBitmap( bmpOut, new Rectangle( 0, 0, 200, 40 ) );
			return bmpOut;
		}

		/// <summary>
		/// Counts pixels with brightness below 0.2, leaving out a two-pixel border on every side.
		/// </summary>
		private static int DarkPixels( Bitmap bmpImage )
		{
			int intDark = 0;
			for( int x = 2; x < bmpImage.Width - 2; x++ )
				for( int y = 2; y < bmpImage.Height - 2; y++ )
					if( bmpImage.GetPixel( x, y ).GetBrightness() < 0.2f ) intDark++;
			return intDark;
		}

		[Fact]
		public void TitleBarsPaintGradientAndText()
		{
			foreach( Control cntrlBar in new Control[] { new TitleBar(), new RoundedTitleBar() } )
			{
				using( cntrlBar )
				{
					cntrlBar.BackColor = Color.SteelBlue;
					cntrlBar.ForeColor = Color.Black;
					cntrlBar.Text = "";
					Bitmap bmpPlain = Draw( cntrlBar );
					// With no text, nothing dark is drawn over SteelBlue. The top row stays near
					// the base blue, the middle row is brightest and the bottom row darkest.
					Assert.Equal( 0, DarkPixels( bmpPlain ) );
					Color colTop = bmpPlain.GetPixel( 100, 2 ), colMiddle = bmpPlain.GetPixel( 100, 20 ), colBottom = bmpPlain.GetPixel( 100, 37 );
					Assert.True( Math.Abs( colTop.B - Color.SteelBlue.B ) < 30, cntrlBar.GetType().Name + " top " + colTop );
					Assert.True( colMiddle.GetBrightness() > colTop.GetBrightness() && colTop.GetBrightness() > colBottom.GetBrightness(), cntrlBar.GetType().Name );

					// Black text is expected to add more than 20 dark pixels.
					cntrlBar.Text = "WWWW";
					Assert.True( DarkPixels( Draw( cntrlBar ) ) > 20, cntrlBar.GetType().Name );
				}
			}
		}

		[Fact]
		public void PropertyTableShowsItsSpecsInAGrid()
		{
			PropertyTable ptTable = new PropertyTable();
			ptTable.Properties.Add( new PropertySpec( "Title", typeof( string ) ) );
			ptTable.Properties.Add( new PropertySpec( "Count", typeof( int ) ) );
			// A value set through the indexer before the grid is attached is what the grid is
			// expected to read.
			ptTable["Title"] = "first";
			List<string> lstSet = new List<string>();
			ptTable.SetValue += ( objSender, e ) => lstSet.Add( e.Property.Name + "=" + e.Value );

			using( Form frmHost = new Form() )
			using( PropertyGrid pgGrid = new PropertyGrid { Dock = DockStyle.Fill } )
			{
				frmHost.Controls.Add( pgGrid );
				frmHost.Show();
				pgGrid.SelectedObject = ptTable;
				// Climbs from the selected item to the root, then walks every level and collects
				// property rows, since the grid nests them under category items.
				GridItem giRoot = pgGrid.SelectedGridItem;
				while( giRoot.Parent != null ) giRoot = giRoot.Parent;
				List<GridItem> lstRows = new List<GridItem>();
				Action<GridItem> actWalk = null;
				actWalk = gi => { foreach( GridItem giChild in gi.GridItems ) { if( giChild.GridItemType == GridItemType.Property ) lstRows.Add( giChild ); actWalk( giChild ); } };
				actWalk( giRoot );

				// The labels are sorted here, so the check does not depend on grid order. The
				// types come from each PropertySpec.
				Assert.Equal( new[] { "Count Int32", "Title String" }, lstRows.Select( gi => gi.Label + " " + gi.PropertyDescriptor.PropertyType.Name ).OrderBy( s => s ).ToArray() );
				GridItem giTitle = lstRows.Single( gi => gi.Label == "Title" );
				Assert.Equal( "first", giTitle.Value );
				// Writes through the descriptors, as an edit in the grid would. The indexer then
				// sees the new values, and SetValue fires once per write, in order.
				giTitle.PropertyDescriptor.SetValue( ptTable, "second" );
				lstRows.Single( gi => gi.Label == "Count" ).PropertyDescriptor.SetValue( ptTable, 7 );
				Assert.Equal( "second", ptTable["Title"] );
				Assert.Equal( 7, ptTable["Count"] );
				Assert.Equal( new[] { "Title=second", "Count=7" }, lstSet.ToArray() );
				ptTable["Count"] = 9;
				// TypeDescriptor reaches the same descriptors, so a value set through the indexer
				// reads back through them.
				Assert.Equal( 9, TypeDescriptor.GetProperties( ptTable )["Count"].GetValue( ptTable ) );
			}
		}

		private enum Shade { Dark_Blue, Light_Red }

		[Fact]
		public void ListEntriesBindAndSort()
		{
			// Built from an enum, the names show underscores as spaces, and the list is read-only.
			ListEntryCollection lecShades = new ListEntryCollection( typeof( Shade ) );
			Assert.Equal( new[] { "Dark Blue", "Light Red" }, lecShades.Cast<ListEntry>().Select( le => le.Name ).ToArray() );
			Assert.Equal( Shade.Light_Red, lecShades[1].Value );
			Assert.True( lecShades.IsReadOnly );

			Document[] adocItems = { new Document { Name = "one" }, new Document { Name = "two" } };
			// Built from objects with Name as the display member. Contains matches an entry by
			// name even with a null value, and an entry equals its name string.
			ListEntryCollection lecDocuments = new ListEntryCollection( adocItems, "Name" );
			ListEntry leTwo = lecDocuments[1];
			Assert.Equal( 1, lecDocuments.IndexOf( leTwo ) );
			Assert.True( lecDocuments.Contains( new ListEntry( "two", null ) ) );
			Assert.True( leTwo.Equals( "two" ) );

			using( Form frmHost = new Form() )
			using( ComboBox cbList = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList } )
			{
				frmHost.Controls.Add( cbList );
				frmHost.Show();
				// Bound to a drop-down list, the selected entry's Value is the document object
				// itself.
				cbList.DataSource = lecDocuments;
				cbList.DisplayMember = "Name";
				cbList.SelectedItem = leTwo;
				Assert.Equal( 1, cbList.SelectedIndex );
				Assert.Same( adocItems[1], ( (ListEntry)cbList.SelectedItem ).Value );
			}
			lecDocuments.Remove( leTwo );
			Assert.Single( lecDocuments );

			Document[] adocSort = { new Document { Name = "b" }, new Document { Name = "C" }, new Document { Name = "a" } };
			// true sorts in descending order. C before b and a shows that case is ignored, since
			// ordinal order would put C last.
			Array.Sort( adocSort, new PropertyComparer( typeof( Document ), "Name", true ) );
			Assert.Equal( new[] { "C", "b", "a" }, adocSort.Select( d => d.Name ).ToArray() );
			// A member that Document does not have is refused when the comparer is built.
			Assert.Throws<ArgumentException>( () => new PropertyComparer( typeof( Document ), "Missing" ) );

			ListViewItem[] alviRows = { new ListViewItem( new[] { "x", "2" } ), new ListViewItem( new[] { "y", "1" } ) };
			// Sorts on subitem 1, so "1" puts y first, and Reverse flips the order.
			Array.Sort( alviRows, new ListViewItemComparer( 1 ) );
			Assert.Equal( "y", alviRows[0].Text );
			ListViewItemComparer lvicInvert = new ListViewItemComparer( 1 );
			lvicInvert.Reverse();
			Array.Sort( alviRows, lvicInvert );
			Assert.Equal( "x", alviRows[0].Text );
		}

		[Fact]
		public void ControlHelpersWalkTheTree()
		{
			using( Form frmHost = new Form() )
			{
				GroupBox gbGroup = new GroupBox();
				TextBox tbInner = new TextBox(), tbOuter = new TextBox(), tbQuiet = new TextBox();
				Label lblCaption = new Label();
				gbGroup.Controls.Add( tbInner );
				gbGroup.Controls.Add( lblCaption );
				frmHost.Controls.AddRange( new Control[] { gbGroup, tbOuter, tbQuiet } );
				frmHost.Show();

				ErrorProvider epErrors = new ErrorProvider();
				epErrors.SetError( tbInner, "bad" );
				epErrors.SetError( tbOuter, "worse" );
				int intErrored = -1;
				// The count runs on a worker with a timed Join, so a hang fails with a message
				// rather than stalling the run. Two of the text boxes carry errors.
				Thread thrCount = new Thread( () => intErrored = Utility.Controls_CountErrored( frmHost, epErrors ) ) { IsBackground = true };
				thrCount.Start();
				Assert.True( thrCount.Join( 10000 ), "Controls_CountErrored did not return" );
				Assert.Equal( 2, intErrored );

				// Disabling active controls turns off the text boxes but leaves the group box and
				// the label enabled.
				Utility.Controls_EnableActive( frmHost, false );
				Assert.False( tbInner.Enabled || tbOuter.Enabled );
				Assert.True( gbGroup.Enabled && lblCaption.Enabled );

				tbInner.DataBindings.Add( "Text", new Document { Name = "bound" }, "Name" );
				Assert.Equal( "bound", tbInner.Text );
				// Clearing the bindings also reaches the text box nested inside the group box.
				Utility.Controls_ClearBindings( frmHost );
				Assert.Equal( 0, tbInner.DataBindings.Count );
			}

			using( LinkLabel llblLinks = new LinkLabel() )
			{
				// Each anchor becomes a link over its text in the plain result, carrying its href
				// as LinkData: help at 4 for 4 characters, "the FAQ" at 12 for 7. Both quote
				// styles are read.
				Utility.HTMLToLinkLabel( "See <a href='http://127.0.0.1/help'>help</a> or <a href=\"http://127.0.0.1/faq\">the FAQ</a>.", llblLinks, true );
				Assert.Equal( "See help or the FAQ.", llblLinks.Text );
				Assert.Equal( new[] { "4 4 http://127.0.0.1/help", "12 7 http://127.0.0.1/faq" },
					llblLinks.Links.Cast<LinkLabel.Link>().Select( l => l.Start + " " + l.Length + " " + l.LinkData ).ToArray() );
			}

			DataObject doClip = new DataObject();
			// The HTML clipboard data starts with an ASCII header of byte offsets, and fnOffset
			// reads each one from the first 120 bytes. The fragment decodes as UTF-8, so é counts
			// as two bytes. StartHTML points at <html>, and EndHTML equals the data length.
			Utility.CopyHtmlToDataObject( "<b>caf\u00e9</b>", doClip );
			byte[] abData = ( (MemoryStream)doClip.GetData( DataFormats.Html ) ).ToArray();
			string strHeader = Encoding.ASCII.GetString( abData, 0, 120 );
			Func<string, int> fnOffset = strName => int.Parse( Regex.Match( strHeader, strName + @":(\d+)" ).Groups[1].Value );
			Assert.Equal( "<b>caf\u00e9</b>", Encoding.UTF8.GetString( abData, fnOffset( "StartFragment" ), fnOffset( "EndFragment" ) - fnOffset( "StartFragment" ) ) );
			Assert.StartsWith( "<html>", Encoding.UTF8.GetString( abData, fnOffset( "StartHTML" ), 6 ) );
			Assert.Equal( abData.Length, fnOffset( "EndHTML" ) );
		}

		[Fact]
		public void SetTextRunsOnTheControlsThread()
		{
			using( Form frmHost = new Form() )
			{
				Label lblStatus = new Label();
				frmHost.Controls.Add( lblStatus );
				frmHost.Show();
				int intUiThread = Thread.CurrentThread.ManagedThreadId, intSetThread = 0;
				// SetText is called from a worker, and the setter is expected to run on the form's
				// own thread.
				Thread thrWorker = new Thread( () => Delegates.SetText( lblStatus, s => { intSetThread = Thread.CurrentThread.ManagedThreadId; lblStatus.Text = s; }, "done" ) );
				thrWorker.Start();
				// This thread pumps messages while it waits, so a call sent to it can run.
				Assert.True( ThreadingTests.WaitFor( () => { Application.DoEvents(); return !thrWorker.IsAlive; } ) );
				Assert.Equal( "done", lblStatus.Text );
				Assert.Equal( intUiThread, intSetThread );
			}
		}

		[Fact]
		public void PageSetupIsSavedAndRestored()
		{
			using( TempDir tdDir = new TempDir() )
			{
				PrintDocument pdSource = new PrintDocument();
				// Needs a default printer, and the message says so when there is none.
				Assert.True( pdSource.PrinterSettings.IsValid, "no default printer" );
				pdSource.DefaultPageSettings.Margins = new Margins( 11, 22, 33, 44 );
				pdSource.DefaultPageSettings.Landscape = true;
				// Picks a paper size other than the current one, so that the restore shows a
				// change.
				PaperSize psOther = pdSource.PrinterSettings.PaperSizes.Cast<PaperSize>().First( ps => ps.PaperName != pdSource.DefaultPageSettings.PaperSize.PaperName );
				pdSource.DefaultPageSettings.PaperSize = psOther;
				string strSource = pdSource.DefaultPageSettings.PaperSource.SourceName;
				SettingStore ssWrite = new SettingStore( tdDir.File( "app.settings" ) );
				CommonStorage.Printing_SaveSettings( ssWrite, "Printing", pdSource );
				ssWrite.Save();

				PrintDocument pdTarget = new PrintDocument();
				// A fresh document and a new store on the same file, so the values can only come
				// from what Save wrote.
				CommonStorage.Printing_LoadSettings( new SettingStore( tdDir.File( "app.settings" ) ), "Printing", pdTarget );
				Margins mTarget = pdTarget.DefaultPageSettings.Margins;
				Assert.Equal( new[] { 11, 22, 33, 44 }, new[] { mTarget.Left, mTarget.Right, mTarget.Top, mTarget.Bottom } );
				Assert.True( pdTarget.DefaultPageSettings.Landscape );
				Assert.Equal( psOther.PaperName, pdTarget.DefaultPageSettings.PaperSize.PaperName );
				Assert.Equal( strSource, pdTarget.DefaultPageSettings.PaperSource.SourceName );
			}
		}

		[Fact]
		public void SearchOptionsAreSavedAndRestored()
		{
			using( TempDir tdDir = new TempDir() )
			{
				string strFile = tdDir.File( "app.settings" );
				SearchReplace srSource = new SearchReplace
				{
					FindWhatMRU = "one\0two words\0three",
					ReplaceWithMRU = "uno\0dos",
					WholeWordOnly = true,
					MatchCase = true,
					SearchMeathod = SearchReplace.Meathod.RegEx
				};
				SettingStore ssWrite = new SettingStore( strFile );
				// The last argument decides whether the replace history is kept. With true,
				// ReplaceWithMRU comes back. In the second round, saved and loaded with false, it
				// comes back empty.
				CommonStorage.SearchReplace_SaveSettings( ssWrite, "Search\\Main", srSource, true );
				ssWrite.Save();

				SearchReplace srTarget = new SearchReplace();
				CommonStorage.SearchReplace_LoadSettings( new SettingStore( strFile ), "Search\\Main", srTarget, true );
				Assert.Equal( "one\0two words\0three", srTarget.FindWhatMRU );
				// FindWhat is restored as the first history entry.
				Assert.Equal( "one", srTarget.FindWhat );
				Assert.Equal( "uno\0dos", srTarget.ReplaceWithMRU );
				Assert.True( srTarget.WholeWordOnly && srTarget.MatchCase );
				Assert.Equal( SearchReplace.Meathod.RegEx, srTarget.SearchMeathod );
				// No file matching *.setbad* may appear beside the settings file after the load.
				Assert.Empty( Directory.GetFiles( tdDir.Path, "*.setbad*" ) );

				ssWrite = new SettingStore( strFile );
				srSource.FindWhatMRU = "only";
				CommonStorage.SearchReplace_SaveSettings( ssWrite, "Search\\Main", srSource, false );
				ssWrite.Save();
				srTarget = new SearchReplace();
				CommonStorage.SearchReplace_LoadSettings( new SettingStore( strFile ), "Search\\Main", srTarget, false );
				Assert.Equal( "only", srTarget.FindWhatMRU );
				Assert.Equal( "", srTarget.ReplaceWithMRU );
			}
		}
	}
}
