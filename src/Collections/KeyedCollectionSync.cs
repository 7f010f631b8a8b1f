using System.Collections.Generic;
using System.Linq;
using GalroRo.Interior.Threading;

namespace GalroRo.Interior.Collections
{
	/// <summary>
	/// A collection used to synchronise two collections which have the same
	/// keys. It is possible that not all the elements in the source
	/// collection have corresponding elements in the target collection,
	/// and vice versa.
	/// </summary>
	public class KeyedCollectionSync<TKey, TSource, TDest>
	{
		/// <summary>
		/// Defines the types of ways in which the two collections
		/// being synchronised can actually be synchronised. 
		/// </summary>
		public enum SyncDirection
		{
			/// <summary>
			/// The dest collection is brought in line with the source
			/// collection. Source-only items are added to the dest,
			/// dest-only items are removed from the dest, and differing
			/// items are updated in the dest.
			/// </summary>
			SourceToDest = 0,

			/// <summary>
			/// Source and dest are assumed to both be actual collections in
			/// their own right. Both can be updated from the other.
			/// Source adds will add the dest value if there isn't already
			/// a dest value, and vice versa.
			/// </summary>
			BothInclusive = 1,
			/// <summary>
			/// Source and dest are assumed to both be actual collections in
			/// their own right. Only items present in both are kept:
			/// source-only items are removed from the source, and dest-only
			/// items are removed from the dest.
			/// </summary>
			BothExclusive = 2,
		};

		/// <summary>
		/// Defines the actions that can be requested to synchronise
		/// the two collections.
		/// </summary>
		public enum SyncAction
		{
			/// <summary>
			/// Add the value to the source collection.
			/// </summary>
			AddSoure = 0,

			/// <summary>
			/// Add the value to the dest collection.
			/// </summary>
			AddDest = 1,

			/// <summary>
			/// Remove the value from the source collection.
			/// </summary>
			RemoveSource = 2,

			/// <summary>
			/// Remove the value from the dest collection.
			/// </summary>
			RemoveDest = 3,

			/// <summary>
			/// Update the dest value from the source value.
			/// </summary>
			UpdateDest = 4,
		};

		/// <summary>
		/// Defines the method for determining whether
		/// two value objects are equal. 
		/// </summary>
		/// <param name="vpValues">Value pair to check.</param>
		/// <returns>True if objects are equal.</returns>
		public delegate bool ObjectsEqualCallback(ValuePair vpValues);


		/// <summary>
		/// Defines a method to do synchronise the two collections.
		/// </summary>
		/// <param name="saAction">The synchronisation action to use
		/// to try and eliminate the difference.</param>
		/// <param name="tKey">The value of the key at the point of
		/// synchronisation.</param>
		/// <param name="vpValues">The values of the mismatching data
		/// elements at the point of synchronisation</param>
		public delegate void UpdateListCallback(SyncAction saAction, TKey tKey, ValuePair vpValues);

		/// <summary>
		/// Provides a class to contain a source and target
		/// value where the source or target, or both, can
		/// be empty.
		/// </summary>
		public class ValuePair
		{
			/// <summary>
			/// Defines the possible differences
			/// </summary>
			public enum Difference
			{
				/// <summary>
				/// None covers equal values and both sides missing; Different only arises when both
				/// sides are present and the equality callback returns false.
				/// </summary>
				None = 0,
				Different = 1,
				SourceOnly = 2,
				DestOnly = 3,
			};


			#region Other members of ValuePair

			private TSource m_tSource = default(TSource);

			private TDest m_tDest = default(TDest);

			/// <summary>
			/// Initializes an instance of the ValuePair
			/// class.
			/// </summary>
			internal ValuePair()
			{
			}


			/// <summary>
			/// Gets and sets the value of the source object. Can be null.
			/// </summary>
			public TSource Source
			{
				get { return m_tSource; }
				set { m_tSource = value; }
			}

			/// <summary>
			/// Gets and sets the value of the dest object. Can be null.
			/// </summary>
			public TDest Dest
			{
				get { return m_tDest; }
				set { m_tDest = value; }
			}

			/// <summary>
			/// Gets the state of this pair's difference.
			/// </summary>
			/// <param name="delObjectsEqual">Callback to use to evaulate equality.</param>
			/// <returns>The difference value.</returns>
			public Difference GetDifference(ObjectsEqualCallback delObjectsEqual )
			{
				// For a value-type TSource or TDest this null test is always false, so such values
				// are never treated as missing.
				if( m_tSource == null )
				{
					if( m_tDest == null )
					{
						/// Both null is considered to
						/// be no difference.
						return Difference.None;
					}

					else
					{
						return Difference.DestOnly;
					}
				}

				else
				{
					if( m_tDest == null )
					{
						return Difference.SourceOnly;
					}

					else
					{
						// Without a callback, two present values always count as equal, so
						// Different is never returned.
						if( delObjectsEqual != null )
						{
							// The callback receives this pair and can read both Source and Dest.
							return delObjectsEqual( this ) ? Difference.None : Difference.Different;
						}

						else
						{
							return Difference.None;
						}
					}
				}
			}


			/// <summary>
			/// Updates the source object.
			/// </summary>
			/// <param name="tNew">Replacement value.</param>
			internal void UpdateSource(TSource tNew)
			{
				m_tSource = tNew;
			}

			/// <summary>
			/// Updates the destination object.
			/// </summary>
			/// <param name="tNew">Replacement value.</param>
			internal void UpdateDest(TDest tNew)
			{
				m_tDest = tNew;
			}
			#endregion
		}   /// ValuePair


		/// <summary>
		/// One entry per key holds both sides; a key whose two values are both null stays here and
		/// counts as None.
		/// </summary>
		private Dictionary<TKey, ValuePair> m_dictAmalgamated = new Dictionary<TKey, ValuePair>();

		/// <summary>
		/// Clears both source and destination collections
		/// of all elements.
		/// </summary>
		public void Clear()
		{
			// Clears both sides at once because they share one dictionary.
			m_dictAmalgamated.Clear();
		}

		/// <summary>
		/// Adds the specified value to the source with the
		/// specified key.
		/// </summary>
		/// <param name="tKey">Key to add to.</param>
		/// <param name="tValue">Value to add.</param>
		public void AddSource(TKey tKey, TSource tValue)
		{
			//	See if there's an existing value pair we can
			//	add to.
			ValuePair vpValues;

			// A null key throws ArgumentNullException here. Adding the same key again replaces the
			// earlier source value and leaves the dest side untouched.
			if( !m_dictAmalgamated.TryGetValue( tKey, out vpValues ) )
			{
				//	None found - start a new one.
				vpValues = new ValuePair();

				//	Store the pair.
				m_dictAmalgamated.Add( tKey, vpValues );
			}

			//	Update the pair.
			vpValues.UpdateSource( tValue );
		}


		/// <summary>
		/// Adds the specified value to the destination collection
		/// with the specified key.
		/// </summary>
		/// <param name="tKey">Key to add to.</param>
		/// <param name="tValue">Value to add.</param>
		public void AddDest(TKey tKey, TDest tValue)
		{
			//	See if there's an existing value pair we can
			//	add to.
			ValuePair vpValues;

			// As in AddSource, the last value for a key wins and the source side of the pair is
			// untouched.
			if( !m_dictAmalgamated.TryGetValue( tKey, out vpValues ) )
			{
				//	None found - start a new one.
				vpValues = new ValuePair();

				//	Store the pair.
				m_dictAmalgamated.Add( tKey, vpValues );
			}

			//	Update the pair.
			vpValues.UpdateDest( tValue );
		}


		/// <summary>
		/// Adds the specified values to the source collection.
		/// </summary>
		/// <param name="dictAdd">Key/value pairs to add to collection.</param>
		public void AddSource(IDictionary<TKey, TSource> dictAdd)
		{
			//	See if there's an existing value pair we can
			//	add to.
			ValuePair vpValues;

			// A null dictionary throws NullReferenceException; the last value added for a key
			// wins.
			foreach( KeyValuePair<TKey, TSource> pair in dictAdd )
			{
				//	Locate any existing pair.
				if( !m_dictAmalgamated.TryGetValue( pair.Key, out vpValues ) )
				{
					//	None found - start a new one.
					vpValues = new ValuePair();

					//	Store the pair.
					m_dictAmalgamated.Add( pair.Key, vpValues );
				}

				//	Update the pair.
				vpValues.UpdateSource( pair.Value );
			}	///	each pair in input dictionary
		}



		/// <summary>
		/// Adds the specified values to the destination collection.
		/// </summary>
		/// <param name="dictAdd">Key/value pairs to add.</param>
		public void AddDest(IDictionary<TKey, TDest> dictAdd)
		{
			//	See if there's an existing value pair we can
			//	add to.
			ValuePair vpValues;

			foreach( KeyValuePair<TKey, TDest> pair in dictAdd )
			{
				//	Locate any existing pair.
				if( !m_dictAmalgamated.TryGetValue( pair.Key, out vpValues ) )
				{
					//	None found - start a new one.
					vpValues = new ValuePair();

					//	Store the pair.
					m_dictAmalgamated.Add( pair.Key, vpValues );
				}

				//	Update the pair.
				vpValues.UpdateDest( pair.Value );
			}	///	each pair in input dictionary
		}


		/// <summary>
		/// Processes the current list of differences and executes the 
		/// synchronisation of the two collections in the appropriate
		/// direction, in line with the specified direction flags.
		/// Only calls the update callback if the two values being compared
		/// are not null.
		/// </summary>
		/// <param name="sdDirection">Control flags indicating which way to
		/// update the collections.</param>
		/// <param name="delListUpdate">Method that will carry out
		/// the actual work of synchronisation.</param>
		public void ProcessDifferences(
			SyncDirection sdDirection,
			UpdateListCallback delListUpdate)
		{
			// With no equality callback, pairs with both sides present never differ, so UpdateDest
			// is never requested.
			ProcessDifferences( sdDirection, null, delListUpdate );
		}

		/// <summary>
		/// Processes the current list of differences and executes the 
		/// synchronisation of the two collections in the appropriate
		/// direction, in line with the specified direction flags.
		/// Only calls the update callback if the two values being compared
		/// are not null.
		/// </summary>
		/// <param name="sdDirection">Control flags indicating which way to
		/// update the collections.</param>
		/// <param name="delObjectsEqual">Callback to use to compare two objects
		/// for equality or inequality.</param>
		/// <param name="delListUpdate">Method that will carry out
		/// the actual work of synchronisation.</param>
		public void ProcessDifferences(
			SyncDirection sdDirection,
			ObjectsEqualCallback delObjectsEqual,
			UpdateListCallback delListUpdate)
		{
			// The callback must not add new keys to or clear this collection during the loop,
			// since changing the dictionary while enumerating it throws InvalidOperationException.
			// Callbacks follow dictionary order, which is not guaranteed to match insertion order.
			foreach( KeyValuePair<TKey, ValuePair> pair in m_dictAmalgamated )
			{
				switch( pair.Value.GetDifference( delObjectsEqual ) )
				{
					case ValuePair.Difference.None:
						break;

					case ValuePair.Difference.Different:
						// Only SourceToDest updates a differing dest; both Both modes leave
						// differing pairs alone.
						switch( sdDirection )
						{
							case SyncDirection.SourceToDest:
								delListUpdate( SyncAction.UpdateDest, pair.Key,
									pair.Value );
								break;
						}
						break;

					case ValuePair.Difference.SourceOnly:
						switch( sdDirection )
						{
							case SyncDirection.SourceToDest:
								delListUpdate( SyncAction.AddDest, pair.Key,
									pair.Value);
								break;

							// Keeps the union of keys, so a source-only value is copied to the
							// dest.
							case SyncDirection.BothInclusive:
								delListUpdate( SyncAction.AddDest, pair.Key,
									pair.Value);
								break;

							// Only keys present on both sides survive, so a source-only value is
							// removed from the source.
							case SyncDirection.BothExclusive:
								delListUpdate( SyncAction.RemoveSource, pair.Key,
									pair.Value );
								break;
						}
						break;

					case ValuePair.Difference.DestOnly:
						switch( sdDirection )
						{
							case SyncDirection.SourceToDest:
								delListUpdate( SyncAction.RemoveDest, pair.Key,
									pair.Value );
								break;

							// AddSoure carries the value in vpValues.Dest; the source side is null
							// at this point.
							case SyncDirection.BothInclusive:
								delListUpdate( SyncAction.AddSoure, pair.Key,
									pair.Value);
								break;

							case SyncDirection.BothExclusive:
								delListUpdate( SyncAction.RemoveDest, pair.Key,
									pair.Value );

								break;
						}
						break;
				}
			}   /// next
		}   /// ProcessDifferences


		/// <summary>
		/// Evaluates the source collection, comparing it to the dest collection.
		/// All value pairs that are not equal are returned.
		/// </summary>
		/// <returns>List of value pairs that differ.</returns>
		public IEnumerable<ValuePair> Differences( ObjectsEqualCallback delObjectsEqual )
		{
			foreach( KeyValuePair<TKey, ValuePair> tItem in m_dictAmalgamated )
			{
				// Lazily evaluated: pairs are compared only as they are enumerated, and adding a
				// new key or clearing mid-enumeration throws InvalidOperationException.
				if( tItem.Value.GetDifference( delObjectsEqual ) != ValuePair.Difference.None )
				{
					yield return tItem.Value;
				}
			}
		}

		/// <summary>
		/// Evaluates the source collection, comparing it to the dest collection.
		/// All elements in the source collection but not in the dest collection are
		/// returned.
		/// </summary>
		/// <returns>List of dictionary items that are source-only.</returns>
		public IEnumerable<TSource> SourceOnly()
		{
			foreach( KeyValuePair<TKey, ValuePair> tItem in m_dictAmalgamated )
			{
				// Passing null skips the equality check, which only separates None from Different
				// and does not affect the SourceOnly test.
				if( tItem.Value.GetDifference( null ) == ValuePair.Difference.SourceOnly )
				{
					yield return tItem.Value.Source;
				}
			}
		}

		/// <summary>
		/// Evaluates the source collection, comparing it to the dest collection.
		/// All elements in the dest collection but not in the source collection are
		/// returned.
		/// </summary>
		/// <returns>List of dictionary items that are dest-only.</returns>
		public IEnumerable<TDest> DestinationOnly()
		{
			foreach( KeyValuePair<TKey, ValuePair> tItem in m_dictAmalgamated )
			{
				// DestOnly likewise depends only on which side is null.
				if( tItem.Value.GetDifference( null ) == ValuePair.Difference.DestOnly )
				{
					yield return tItem.Value.Dest;
				}
			}
		}
	}
}
