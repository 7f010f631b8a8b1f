#region using


using System;


#endregion // using


namespace GalroRo.Interior.WEB.Resource
{


/// <summary>
/// The abstract base class of the results that <see cref="ResourceFetch"/> and <see cref="ResourceFetch_Async"/> fill.
/// </summary>
public abstract class Result : IDisposable
{


  // Constructors
  // ---------------------------------------------------------------------------------------------


  #region Protected constructors


  /// <summary>
  /// Constructs a new instance of the <see cref="Result"/> class.
  /// </summary>
  protected Result()
  {
  }


  #endregion // Protected constructors


  // Public interface
  // ---------------------------------------------------------------------------------------------


  #region Implementation of IDisposable
  
  
  /// <summary>
  /// Releases all the resources used by the current instance.
  /// </summary>
  public void Dispose()
  {
    // This class follows MSDN's Dispose pattern found in "Implementing a Dispose Method"
    // http://msdn2.microsoft.com/en-us/library/fs2xkftw.aspx
    
    Dispose(true);
    // Runs only after Dispose(true) returns; if it throws, the finalizer still runs Dispose(false)
    // later.
    GC.SuppressFinalize(this);
  }

  #endregion // Implementation of IDisposable
  
  
  #region Close [method]


  /// <summary>
  /// Closes the resource.
  /// </summary>
  public void Close()
  {
    // Same as Dispose, so calling Close and then Dispose does no extra work.
    Dispose();
  }
  
  
  #endregion // Close [method]


  #region RequestURL [property]

  /// <summary>
  /// Gets or sets the original request URL.
  /// </summary>
  /// <value>URL.</value>
  public string RequestURL
  {
    get { return m_strRequestURL; }
    // Only code in this assembly can assign the URLs; derived types elsewhere can only read them.
    internal set { m_strRequestURL = value; }
  }
  private string m_strRequestURL;

  #endregion // RequestURL [property]


  #region ResponseURL [property]

  /// <summary>
  /// Gets or sets the (potentially redirected) URL that the request resulted in.
  /// </summary>
  /// <value>URL.</value>
  public string ResponseURL
  {
    get { return m_strResponseURL; }
    internal set { m_strResponseURL = value; }
  }
  /// <summary>
  /// Starts empty, while RequestURL starts null until it is assigned.
  /// </summary>
  private string m_strResponseURL = String.Empty;

  #endregion // ResponseURL [property]


  // Protected methods and properties
  // ---------------------------------------------------------------------------------------------


  #region _CheckDisposed()


  /// <summary>
  /// Throws a <see cref="ObjectDisposedException"/> if the <see cref="Disposed"/> property is <see langword="true"/>.
  /// </summary>
  protected void _CheckDisposed()
  {
    if (m_bDisposed)
    {
      // Uses the runtime type, so the message names the derived result class.
      throw new ObjectDisposedException(GetType().FullName);
    }
  }


  #endregion // _CheckDisposed()


  #region Disposed [property]


  /// <summary>
  /// Gets a value indicating whether this object is already disposed.
  /// </summary>
  protected bool Disposed
  {
    get { return m_bDisposed; }
  }
  


  #endregion // Disposed [property]
  

  #region Dispose(bool bDisposing)


  /// <summary>
  /// Releases the unmanaged resources used by an instance of the <see cref="Result"/> class and 
  /// optionally releases the managed resources.
  /// </summary>
  /// <param name="bDisposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
  protected virtual void Dispose(bool bDisposing)
  {
    if (!m_bDisposed)
    {
      if (bDisposing)
      {
        // Cleared to empty rather than null, and the getters never call _CheckDisposed, so both
        // URLs stay readable after disposal and return empty.
        m_strRequestURL = String.Empty;
        m_strResponseURL = String.Empty;
        // Dispose managed resources.
      }
    }
    // Set on every call, including the finalizer path, so a later Dispose skips the clearing above
    // and _CheckDisposed starts throwing.
    m_bDisposed = true;
  }


  #endregion // Dispose(bool bDisposing)
  

  #region [private] Methods
  
  
  /// <summary>
  /// Completes the download.
  /// </summary>
  internal abstract void DownloadComplete();


  /// <summary>
  /// Appends data to the result.
  /// </summary>
  /// <param name="abReadBuffer">Buffer containing the data to append.</param>
  /// <param name="nRead">
  /// Number of bytes to read from the buffer. 
  /// Sometimes the provided buffer isn't full and contains leftovers from previous data!
  /// </param>
  internal abstract void AppendData(byte[] abReadBuffer, int nRead);
  
  
  /// <summary>
  /// Indications that the download has failed.
  /// </summary>
  internal abstract void DownloadErrored();
  
  
  #endregion // [private] Methods
  

  // Overrides
  // ---------------------------------------------------------------------------------------------


  #region Finalize()


  /// <summary>
  /// Releases unmanaged resources and performs other cleanup operations before the Result is 
  /// reclaimed by garbage collection.
  /// </summary>
  ~Result()
  {
    // Passes false so that finalization never touches managed state, including the URL fields.
    Dispose(false);
  }
  

  #endregion // Finalize()


  // Private members
  // ---------------------------------------------------------------------------------------------


  private bool m_bDisposed = false;

} // class Result


} // namespace GalroRo.Interior.WEB.Resource
