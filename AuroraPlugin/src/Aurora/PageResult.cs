/*
 * Page outcome values and the event data that carries one plus an optional payload; Ok, OK and
 * Accept equal Complete.
 */
using System;

namespace Aurora
{
  public enum PageResult
  {
    /// <summary>
    /// Cancel is the only alias of Canceled.
    /// </summary>
    Complete = 0,
    Canceled = 1,
    Button1 = 2,
    Ok = Complete,
    OK = Complete,
    Accept = Complete,
    Cancel = Canceled
  }

  public class PageCompletedEventArgs : EventArgs
  {
    public PageCompletedEventArgs(PageResult result, object data)
    {
      Result = result;
      Data = data;
    }

    public PageResult Result { get; }
    public object Data { get; }
  }
}
