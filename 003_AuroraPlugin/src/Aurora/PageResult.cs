using System;

namespace Aurora
{
  public enum PageResult
  {
    Complete = 0,
    Canceled = 1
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
