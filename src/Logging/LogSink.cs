using System;

namespace GalroRo.Interior.Logging
	{
		/// <summary>
		/// Base class for all log output
		/// </summary>
		public abstract class LogSink : IDisposable
			{
				/// <summary>
				/// Bit mask of message verbosities this sink accepts; MatchMask intersects it with
				/// a message's type.
				/// </summary>
				private readonly MessageType _mtFilter = MessageType.None;
				private readonly AdditionalInfo _aiExtraInfo = AdditionalInfo.None;

				private AdditionalInfo _aiNativeExtraInfo = AdditionalInfo.None;
				private AdditionalInfoProcessor _aipProcessor = new AdditionalInfoProcessor();

				/// <summary>
				/// Create a basic log sink
				/// </summary>
				/// <param name="mtFilter">Mask for messages logged to this sink</param>
				protected LogSink(MessageType mtFilter)
					{
						_mtFilter = mtFilter;
					}

				/// <summary>
				/// Create a log sink that adds custom information to messages
				/// </summary>
				/// <param name="mtFilter">Mask for messages logged to this sink</param>
				/// <param name="aiExtraInfo">Extra information to auto-include with messages logged to this sink</param>
				protected LogSink(MessageType mtFilter, AdditionalInfo aiExtraInfo)
					{
						_mtFilter = mtFilter;
						// The Native flag is stripped from caller-supplied extra info.
						_aiExtraInfo = aiExtraInfo & ~AdditionalInfo.Native;
					}

				#region IDisposable Members - Call base for implementation reference

				private Boolean _bDisposed = false;

				/// <summary>
				/// Main dispose method for all logging output backends
				/// </summary>
				void IDisposable.Dispose()
					{
						this.DisposeObject(true);
						GC.SuppressFinalize(this);
					}

				/// <summary>
				/// Main dispose method for all logging output backends
				/// </summary>
				/// <param name="bDisposing">Is the object disposing (or being GC'd)</param>
				protected virtual void DisposeObject(Boolean bDisposing)
					{
						// The Disposing event fires at most once, even if both Dispose and the
						// finalizer run.
						if (_bDisposed == false)
							{
								if (_ehDisposing != null)
									{
										_ehDisposing(this, EventArgs.Empty);
									}
							}
						_bDisposed = true;
					}

				/// <summary>
				/// Report if an object has already been disposed
				/// </summary>
				protected Boolean Disposed
					{
						get
							{
								return _bDisposed;
							}
					}


				/// <summary>
				/// Check if the object has been disposed, throw an exception if it has
				/// </summary>
				protected void _CheckDisposed()
					{
						if (_bDisposed) throw new ObjectDisposedException(this.GetType().FullName);
					}

				/// <summary>
				/// Make sure the object is disposed on GC
				/// </summary>
				~LogSink()
					{
						// From the finalizer, bDisposing is false so overrides must not touch
						// other managed objects.
						this.DisposeObject(false);
					}

				private EventHandler _ehDisposing;
				/// <summary>
				/// Event to notify when the object is about to dispose
				/// </summary>
				public event EventHandler Disposing
					{
						add
							{
								// Lock-free subscribe: retry until no other thread changed the
								// delegate between reading and swapping it.
								EventHandler aOrig, aComp;
								aOrig = _ehDisposing;
								do
									{
										aComp = aOrig;
										EventHandler aNew = (EventHandler)System.Delegate.Combine(aComp, value);
										aOrig = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _ehDisposing, aNew, aComp);
									}
								while (aOrig != aComp);
							}
						remove
							{
								EventHandler aOrig, aComp;
								// Same compare-and-swap retry as add, so concurrent removes and
								// adds are not lost.
								aOrig = _ehDisposing;
								do
									{
										aComp = aOrig;
										EventHandler aNew = (EventHandler)System.Delegate.Remove(aComp, value);
										aOrig = System.Threading.Interlocked.CompareExchange<EventHandler>(ref _ehDisposing, aNew, aComp);
									}
								while (aOrig != aComp);
							}
					}

				#endregion

				/// <summary>
				/// Message Mask
				/// </summary>
				public MessageType Filter
					{
						get
							{
								return _mtFilter;
							}
					}

				/// <summary>
				/// Extra info to include with messages
				/// </summary>
				public AdditionalInfo ExtraInfo   
					{
						get
							{
								return _aiExtraInfo;
							}
					}
				/// <summary>
				/// Extra infomation this LogSink can generate itself
				/// </summary>
				public AdditionalInfo NativeExtraInfo
					{
						get
							{
								return _aiNativeExtraInfo;
							}
						protected set
							{
								_aiNativeExtraInfo = value;
							}
					}

				/// <summary>
				/// Additional info processor
				/// </summary>
				protected AdditionalInfoProcessor ExtraInfoProcessor
					{
						get
							{
								return _aipProcessor;
							}
					}

				/// <summary>
				/// Write a simple message
				/// </summary>
				/// <param name="strMessage">Message to write</param>
				/// <param name="strCategory">Message Category</param>
				/// <param name="mtOut">Verbosity of the message</param>
				/// <param name="aiExtraInfo">Extra details to include</param>
				public abstract void WriteMessage(String strMessage, String strCategory, MessageType mtOut, AdditionalInfo aiExtraInfo);

				/// <summary>
				/// Write a multi section message
				/// </summary>
				/// <param name="lmMessage">Message contents</param>
				/// <param name="mtOut">Verbosity of the message</param>
				public abstract void WriteMessage(MessageBuilder lmMessage, MessageType mtOut);

				/// <summary>
				/// Determin if a message verbosity should be visable on this LogSink
				/// </summary>
				/// <param name="mtTest">Target message verbosity</param>
				/// <returns>Matching verbosity</returns>
				protected internal MessageType MatchMask(MessageType mtTest)
					{
						return _mtFilter & mtTest;
					}

				/// <summary>
				/// Combine information availiable in a log message with optional information from the message class and the LogSink
				/// </summary>
				/// <param name="aiExtraInfo">Extraa info to log</param>
				/// <returns>Extra info availiable to the LogFile with the message Extra info masked out</returns>
				protected internal AdditionalInfo MakeExtraInfo(AdditionalInfo aiExtraInfo)
					{
						// Sink defaults are merged with the message's request, then anything this
						// sink produces itself is removed. E.g. (A|B) with native B gives A.
						return (_aiExtraInfo | aiExtraInfo) & ~_aiNativeExtraInfo;
					}
			}
	}
