/*
 * Checks the collection types through xUnit facts. It covers the untyped, generic and string
 * sorted sets for ordering, uniqueness, null refusal, cloning and building from a Hashtable's
 * values, and it checks their synchronized wrappers for enumeration and copying. It also tests
 * case-insensitive splitting, the name map collection's case-insensitive lookup, the actions the
 * keyed collection sync reports for each direction, and the change event arguments. Each fact
 * builds its own objects, so no state passes between them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GalroRo.Interior.Collections;
using Xunit;

namespace GalroRo.Interior.Tests
{
	public class CollectionsTests
	{
		/// <summary>
		/// Swaps the arguments to the default comparer, so a set built with it keeps descending
		/// order, as ssDown's expected 9, 5, 3 shows.
		/// </summary>
		private class Reverse : IComparer
		{
			public int Compare( object x, object y ) { return Comparer.Default.Compare( y, x ); }
		}

		[Fact]
		public void SortedSetKeepsUniqueValuesInOrder()
		{
			SortedSet ssSet = new SortedSet();
			// The second 3 is a duplicate, so three items remain and enumeration yields 3, 5, 9.
			foreach( int intValue in new[] { 5, 3, 9, 3 } ) ssSet.Add( intValue );
			Assert.Equal( 3, ssSet.Count );
			Assert.Equal( new object[] { 3, 5, 9 }, ssSet.Cast<object>().ToArray() );
			Assert.Equal( -1, ssSet.IndexOf( 7 ) );
			Assert.Equal( 1, ssSet.IndexOf( 5 ) );
			Assert.Throws<ArgumentNullException>( () => ssSet.Add( null ) );
			// The clone is taken before Remove( 5 ) and is still expected to hold 5, so the two do
			// not share their items.
			SortedSet ssClone = (SortedSet)ssSet.Clone();
			ssSet.Remove( 5 );
			Assert.Equal( new[] { 3, 9 }, (int[])ssSet.ToArray( typeof( int ) ) );
			Assert.True( ssClone.Contains( 5 ) );

			Collections.SortedSet<string> ssText = new Collections.SortedSet<string>();
			foreach( string strValue in new[] { "pear", "apple", "fig", "apple" } ) ssText.Add( strValue );
			Assert.Equal( new[] { "apple", "fig", "pear" }, (string[])ssText.ToArray( typeof( string ) ) );
			Assert.Equal( "fig", ssText[1] );
			Assert.Throws<ArgumentNullException>( () => ssText.Add( null ) );

			Collections.SortedSet<int> ssDown = new Collections.SortedSet<int>( new Reverse() );
			foreach( int intValue in new[] { 5, 3, 9 } ) ssDown.Add( intValue );
			Assert.Equal( new[] { 9, 5, 3 }, ssDown.Cast<int>().ToArray() );

			// The values are b, a, b and B. The plain and generic sets count b and B as two items,
			// 3 in all. The string set built with true counts 2, so it merges b and B, and
			// removing b leaves only a.
			Hashtable htValues = new Hashtable { { 1, "b" }, { 2, "a" }, { 3, "b" }, { 4, "B" } };
			Assert.Equal( 3, new SortedSet( htValues ).Count );
			Assert.Equal( 3, new Collections.SortedSet<string>( htValues ).Count );
			SortedStringSet sssValues = new SortedStringSet( htValues, true );
			Assert.Equal( 2, sssValues.Count );
			sssValues.Remove( "b" );
			Assert.Equal( "a", sssValues.ToString() );
		}

		[Fact]
		public void SynchronizedWrappersShowTheWrappedItems()
		{
			SortedSet ssSet = new SortedSet();
			foreach( int intValue in new[] { 2, 1, 3 } ) ssSet.Add( intValue );
			SortedSet ssSync = SortedSet.Synchronized( ssSet );
			Assert.Equal( new object[] { 1, 2, 3 }, ((IEnumerable)ssSync).Cast<object>().ToArray() );
			Assert.Equal( new[] { 1, 2, 3 }, (int[])ssSync.ToArray( typeof( int ) ) );

			Collections.SortedSet<string> ssText = new Collections.SortedSet<string>();
			foreach( string strValue in new[] { "b", "a", "c" } ) ssText.Add( strValue );
			Collections.SortedSet<string> ssTextSync = Collections.SortedSet<string>.Synchronized( ssText );
			Assert.Equal( new[] { "a", "b", "c" }, ((IEnumerable)ssTextSync).Cast<string>().ToArray() );
			Assert.Equal( new[] { "a", "b", "c" }, (string[])ssTextSync.ToArray( typeof( string ) ) );

			SortedStringSet sssSet = new SortedStringSet();
			sssSet.AddSplit( "y,x,z", new[] { ',' } );
			SortedStringSet sssSync = SortedStringSet.Synchronized( sssSet );
			Assert.Equal( new[] { "x", "y", "z" }, ((IEnumerable)sssSync).Cast<string>().ToArray() );
			Assert.Equal( new[] { "x", "y", "z" }, (string[])sssSync.ToArray( typeof( string ) ) );
			Assert.Equal( "x;y;z", sssSync.ToString( ";" ) );
		}

		[Fact]
		public void SortedStringSetSplitsIgnoringCase()
		{
			SortedStringSet sssSet = new SortedStringSet();
			// The tokens, split on ',' and trimmed of ' ', are b, a, C, an empty token and A. The
			// expected A,b,C shows that the empty token is dropped, that case is ignored and that
			// the later spelling A is the one shown.
			sssSet.AddSplit( "b, a ,C,,A", new[] { ',' }, new[] { ' ' } );
			Assert.Equal( "A,b,C", sssSet.ToString() );
			Assert.True( sssSet.Contains( "c" ) );
			// B removes b regardless of case, and x, which is absent, changes nothing.
			sssSet.RemoveSplit( "B, x", new[] { ',' }, new[] { ' ' } );
			Assert.Equal( "A|C", sssSet.ToString( "|" ) );
		}

		[Fact]
		public void NameMapCollectionLooksUpNamesIgnoringCase()
		{
			NameMapCollection nmcMaps = new NameMapCollection();
			// Add returns the map, so To can be set on the result. Reading the unknown name alpha
			// through the indexer also yields a map that later counts toward 3.
			nmcMaps.Add( "Zeta" ).To = "z";
			nmcMaps["alpha"].To = "a";
			nmcMaps.Add( "Mid" );
			// Adding a name that is already present, in any case, is expected to return the
			// existing map rather than a second one.
			Assert.Same( nmcMaps["ZETA"], nmcMaps.Add( "zeta" ) );
			Assert.Equal( "z", nmcMaps["zEtA"].To );
			// The order alpha, Mid, Zeta is sorted without regard to case. Ordinal order would put
			// Mid and Zeta before alpha.
			Assert.Equal( new[] { "alpha", "Mid", "Zeta" }, nmcMaps.Cast<NameMap>().Select( nm => nm.From ).ToArray() );
			Assert.True( nmcMaps.Contains( "MID" ) );
			// Removing a name that is not there is expected to do nothing.
			nmcMaps.Remove( "missing" );
			Assert.Equal( 3, nmcMaps.Count );
			nmcMaps.Remove( "mid" );
			Assert.False( nmcMaps.Contains( "Mid" ) );
			// With Mid removed, zeta moves up to index 1.
			Assert.Equal( 1, nmcMaps.IndexOf( "zeta" ) );
		}

		[Fact]
		public void KeyedCollectionSyncReportsEachDirection()
		{
			KeyedCollectionSync<string, string, string> kcsSync = new KeyedCollectionSync<string, string, string>();
			kcsSync.AddSource( new Dictionary<string, string> { { "a", "1" }, { "b", "2" }, { "d", "4" } } );
			kcsSync.AddDest( "b", "2x" );
			kcsSync.AddDest( "c", "3" );
			kcsSync.AddDest( "d", "4" );

			// Runs one direction and returns the reported actions as sorted "action key" text, so
			// the checks do not depend on report order. The comparer treats equal strings as in
			// sync, so d, with 4 on both sides, never appears.
			Func<KeyedCollectionSync<string, string, string>.SyncDirection, string> fnRun = sdDirection =>
			{
				List<string> lstActions = new List<string>();
				kcsSync.ProcessDifferences( sdDirection, vp => vp.Source == vp.Dest,
					( saAction, strKey, vp ) => lstActions.Add( saAction + " " + strKey ) );
				lstActions.Sort();
				return string.Join( ", ", lstActions );
			};

			// a is only in the source, c only in the destination, and b differs (2 against 2x).
			// The one-way sync adds a, removes c and updates b.
			Assert.Equal( "AddDest a, RemoveDest c, UpdateDest b", fnRun( KeyedCollectionSync<string, string, string>.SyncDirection.SourceToDest ) );
			// Inclusive fills in each side's missing key from the other and reports no update for
			// b.
			Assert.Equal( "AddDest a, AddSoure c", fnRun( KeyedCollectionSync<string, string, string>.SyncDirection.BothInclusive ) );
			// Exclusive removes the one-sided keys from whichever side holds them.
			Assert.Equal( "RemoveDest c, RemoveSource a", fnRun( KeyedCollectionSync<string, string, string>.SyncDirection.BothExclusive ) );
			// These return the values of the one-sided keys, not the keys themselves.
			Assert.Equal( new[] { "1" }, kcsSync.SourceOnly().ToArray() );
			Assert.Equal( new[] { "3" }, kcsSync.DestinationOnly().ToArray() );
		}

		[Fact]
		public void ChangeArgumentsCarryKindAndIndex()
		{
			ListChangedEventArgs<string> lceAdded = new ListChangedEventArgs<string>( ListChangeType.Added, 4 );
			Assert.Equal( ListChangeType.Added, lceAdded.Change );
			Assert.Equal( 4, lceAdded.Index );
			// The one-argument constructor leaves Index at -1, as ArrayChangedEventArgs does
			// further down.
			Assert.Equal( -1, new ListChangedEventArgs<string>( ListChangeType.Reset ).Index );

			ArrayChangedEventArgs aceArgs = null;
			// The handler only stores its argument, so the test can read what was passed.
			ArrayChangedEventHandler acehHandler = ( objSender, e ) => aceArgs = e;
			acehHandler( this, new ArrayChangedEventArgs( ArrayChangeType.Removed, 2 ) );
			Assert.Equal( ArrayChangeType.Removed, aceArgs.Change );
			Assert.Equal( 2, aceArgs.Index );
			acehHandler( this, new ArrayChangedEventArgs( ArrayChangeType.Reset ) );
			Assert.Equal( ArrayChangeType.Reset, aceArgs.Change );
			Assert.Equal( -1, aceArgs.Index );
		}
	}
}
