/*
 * Client-side asynchronous calls to a remote kiosk service over RemObjects SDK messaging: each
 * operation packs its arguments into a request message, dispatches it on the client channel, and
 * later reads any result back from that same message. Every operation has three forms: a Begin
 * method that builds and sends the request, an End method that takes the IAsyncResult from Begin,
 * reads the reply and releases the message, and a Task wrapper joining the two. A message belongs
 * to one call from Begin until End or until Begin fails, so each Begin must be matched by exactly
 * one End. CoKioskServiceAsync builds proxies and exposes them only through IKioskService_Async.
 */
namespace Unattended {
  using System;
  using RemObjects.SDK;
  
  
  /// <summary>
  /// The constructors only forward to AsyncProxy; the overloads taking interfaceName hand that name
  /// to the base, so a name other than the InterfaceName constant can be supplied.
  /// </summary>
  public class KioskService_AsyncProxy : AsyncProxy, IKioskService_Async {
    
    public KioskService_AsyncProxy(IMessage message, IClientChannel clientChannel) : 
            base(message, clientChannel) {
    }
    
    public KioskService_AsyncProxy(IMessage message, IClientChannel clientChannel, string interfaceName) : 
            base(message, clientChannel, interfaceName) {
    }
    
    public KioskService_AsyncProxy(IRemoteService remoteService) : 
            base(remoteService) {
    }
    
    public KioskService_AsyncProxy(IRemoteService remoteService, string interfaceName) : 
            base(remoteService, interfaceName) {
    }
    
    /// <summary>
    /// The Uri and url overloads give only an endpoint, so the base must then provide the
    /// ClientChannel and the messages that every Begin method relies on.
    /// </summary>
    public KioskService_AsyncProxy(Uri uri) : 
            base(uri) {
    }
    
    public KioskService_AsyncProxy(string url) : 
            base(url) {
    }
    
    /// <summary>
    /// Fixed interface name; requests are addressed with ActiveInterfaceName from the base, not
    /// with this value directly.
    /// </summary>
    public override string InterfaceName {
      get {
        return "KioskService";
      }
    }
    
    public virtual System.IAsyncResult BeginCardScanned(int SiteCode, int AccessCode, System.AsyncCallback ___callback, object ___userData) {
      // The message comes from the proxy base and from here on must be released by
      // ___ClearMessage, either in the catch below or in EndCardScanned.
      IMessage message = this.___GetMessage();
      try {
        // Addresses the request to the CardScanned method under the "Unattended" service name;
        // this header must be set before any parameter is written.
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "CardScanned");
        // Parameters are written under their names in declaration order, both as 32-bit integers;
        // FinalizeMessage closes the request, so nothing may be written after it.
        message.WriteInt32("SiteCode", SiteCode);
        message.WriteInt32("AccessCode", AccessCode);
        message.FinalizeMessage();
        // Returns at once with the IAsyncResult; the callback, if given, runs when the call
        // completes, and ___userData is carried through unchanged for the caller.
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        // If building or dispatching fails, no End call will ever receive this message, so it is
        // released here before the exception is passed on.
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    public virtual void EndCardScanned(System.IAsyncResult ___asyncResult) {
      // The cast requires the IAsyncResult returned by BeginCardScanned; any other IAsyncResult
      // raises InvalidCastException before the try, so nothing is released.
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      // CardScanned returns nothing, so no value is read; the try exists only so the finally
      // releases the message.
      try {
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    public virtual System.Threading.Tasks.Task CardScannedAsync(int SiteCode, int AccessCode) {
      // The call starts immediately with no callback or user data; FromAsync then calls
      // EndCardScanned on completion, so an exception thrown there faults the returned task.
      System.IAsyncResult asyncResult = BeginCardScanned(SiteCode, AccessCode, null, null);
      return System.Threading.Tasks.Task.Factory.FromAsync(asyncResult, EndCardScanned);
    }
    
    public virtual System.IAsyncResult BeginCompleteStep(string Entry, System.AsyncCallback ___callback, object ___userData) {
      IMessage message = this.___GetMessage();
      try {
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "CompleteStep");
        // Entry is written with the AnsiString streaming format.
        message.WriteAnsiString("Entry", Entry);
        message.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    public virtual void EndCompleteStep(System.IAsyncResult ___asyncResult) {
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      try {
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    public virtual System.Threading.Tasks.Task CompleteStepAsync(string Entry) {
      System.IAsyncResult asyncResult = BeginCompleteStep(Entry, null, null);
      return System.Threading.Tasks.Task.Factory.FromAsync(asyncResult, EndCompleteStep);
    }
    
    public virtual System.IAsyncResult BeginConfirmed(System.AsyncCallback ___callback, object ___userData) {
      IMessage message = this.___GetMessage();
      try {
        // Confirmed takes no arguments, so the request is finalized straight after the header.
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "Confirmed");
        message.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    public virtual void EndConfirmed(System.IAsyncResult ___asyncResult) {
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      try {
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    public virtual System.Threading.Tasks.Task ConfirmedAsync() {
      System.IAsyncResult asyncResult = BeginConfirmed(null, null);
      // A non-generic Task, since EndConfirmed returns void; awaiting it only signals completion
      // or failure.
      return System.Threading.Tasks.Task.Factory.FromAsync(asyncResult, EndConfirmed);
    }
    
    public virtual System.IAsyncResult BeginGetStationList(System.AsyncCallback ___callback, object ___userData) {
      IMessage message = this.___GetMessage();
      try {
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "GetStationList");
        message.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    public virtual string[] EndGetStationList(System.IAsyncResult ___asyncResult) {
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      try {
        // The result is read as a string array whose elements use the AnsiString streaming format;
        // the cast assumes the reply holds an array under "Result".
        return ((string[])(message.Read("Result", typeof(string[]), StreamingFormat.AnsiString)));
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    public virtual System.Threading.Tasks.Task<string[]> GetStationListAsync() {
      System.IAsyncResult asyncResult = BeginGetStationList(null, null);
      // Task<string[]> makes the array returned by EndGetStationList the task's result.
      return System.Threading.Tasks.Task<string[]>.Factory.FromAsync(asyncResult, EndGetStationList);
    }
    
    public virtual System.IAsyncResult BeginGetWeight(System.AsyncCallback ___callback, object ___userData) {
      IMessage message = this.___GetMessage();
      try {
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "GetWeight");
        message.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    public virtual string EndGetWeight(System.IAsyncResult ___asyncResult) {
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      try {
        // The weight arrives as an AnsiString, not a number; any parsing is left to the caller.
        return message.ReadAnsiString("Result");
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    public virtual System.Threading.Tasks.Task<string> GetWeightAsync() {
      System.IAsyncResult asyncResult = BeginGetWeight(null, null);
      return System.Threading.Tasks.Task<string>.Factory.FromAsync(asyncResult, EndGetWeight);
    }
    
    public virtual System.IAsyncResult BeginLogin(string Station, System.AsyncCallback ___callback, object ___userData) {
      IMessage message = this.___GetMessage();
      try {
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "Login");
        message.WriteAnsiString("Station", Station);
        message.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    public virtual bool EndLogin(System.IAsyncResult ___asyncResult) {
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      try {
        // The boolean is read before the finally runs, so the message is still intact when read.
        return message.ReadBoolean("Result");
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    public virtual System.Threading.Tasks.Task<bool> LoginAsync(string Station) {
      // BeginLogin runs immediately, so Station is sent with its value at the moment LoginAsync is
      // called.
      System.IAsyncResult asyncResult = BeginLogin(Station, null, null);
      return System.Threading.Tasks.Task<bool>.Factory.FromAsync(asyncResult, EndLogin);
    }
    
    public virtual System.IAsyncResult BeginLogOut(System.AsyncCallback ___callback, object ___userData) {
      IMessage message = this.___GetMessage();
      try {
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "LogOut");
        message.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    public virtual void EndLogOut(System.IAsyncResult ___asyncResult) {
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      try {
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    /// <summary>
    /// Same pattern as the other void operations: the task completes once EndLogOut has released
    /// the message.
    /// </summary>
    public virtual System.Threading.Tasks.Task LogOutAsync() {
      System.IAsyncResult asyncResult = BeginLogOut(null, null);
      return System.Threading.Tasks.Task.Factory.FromAsync(asyncResult, EndLogOut);
    }
    
    public virtual System.IAsyncResult BeginPing(System.AsyncCallback ___callback, object ___userData) {
      IMessage message = this.___GetMessage();
      try {
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "Ping");
        message.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    public virtual bool EndPing(System.IAsyncResult ___asyncResult) {
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      try {
        // Read the same way as EndLogin; the message is released whether or not the read succeeds.
        return message.ReadBoolean("Result");
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    public virtual System.Threading.Tasks.Task<bool> PingAsync() {
      System.IAsyncResult asyncResult = BeginPing(null, null);
      return System.Threading.Tasks.Task<bool>.Factory.FromAsync(asyncResult, EndPing);
    }
    
    public virtual System.IAsyncResult BeginProcessCreditCard(string Track1, string Track2, string Track3, System.AsyncCallback ___callback, object ___userData) {
      IMessage message = this.___GetMessage();
      try {
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "ProcessCreditCard");
        // The three track strings are written one after another in this order, each under its own
        // name as an AnsiString.
        message.WriteAnsiString("Track1", Track1);
        message.WriteAnsiString("Track2", Track2);
        message.WriteAnsiString("Track3", Track3);
        message.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    public virtual void EndProcessCreditCard(System.IAsyncResult ___asyncResult) {
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      try {
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    public virtual System.Threading.Tasks.Task ProcessCreditCardAsync(string Track1, string Track2, string Track3) {
      System.IAsyncResult asyncResult = BeginProcessCreditCard(Track1, Track2, Track3, null, null);
      return System.Threading.Tasks.Task.Factory.FromAsync(asyncResult, EndProcessCreditCard);
    }
    
    public virtual System.IAsyncResult BeginReset(System.AsyncCallback ___callback, object ___userData) {
      IMessage message = this.___GetMessage();
      try {
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "Reset");
        message.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    /// <summary>
    /// Like the other void End methods, EndReset must still be called, or the message from
    /// BeginReset is never released by this class.
    /// </summary>
    public virtual void EndReset(System.IAsyncResult ___asyncResult) {
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      try {
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    public virtual System.Threading.Tasks.Task ResetAsync() {
      System.IAsyncResult asyncResult = BeginReset(null, null);
      return System.Threading.Tasks.Task.Factory.FromAsync(asyncResult, EndReset);
    }
    
    public virtual System.IAsyncResult BeginSaveSignature(RemObjects.SDK.Types.Binary Signature, System.AsyncCallback ___callback, object ___userData) {
      IMessage message = this.___GetMessage();
      try {
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "SaveSignature");
        // Unlike the other parameters, the Binary signature goes through the general Write, with
        // its type given explicitly and the Default streaming format.
        message.Write("Signature", Signature, typeof(RemObjects.SDK.Types.Binary), StreamingFormat.Default);
        message.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    public virtual void EndSaveSignature(System.IAsyncResult ___asyncResult) {
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      try {
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    public virtual System.Threading.Tasks.Task SaveSignatureAsync(RemObjects.SDK.Types.Binary Signature) {
      System.IAsyncResult asyncResult = BeginSaveSignature(Signature, null, null);
      return System.Threading.Tasks.Task.Factory.FromAsync(asyncResult, EndSaveSignature);
    }
    
    public virtual System.IAsyncResult BeginSendKeys(string Keys, System.AsyncCallback ___callback, object ___userData) {
      IMessage message = this.___GetMessage();
      try {
        message.InitializeRequestMessage(this.ClientChannel, "Unattended", this.ActiveInterfaceName, "SendKeys");
        // Keys is sent as a single AnsiString.
        message.WriteAnsiString("Keys", Keys);
        message.FinalizeMessage();
        return this.ClientChannel.AsyncDispatch(message, ___callback, ___userData);
      }
      catch (System.Exception exception) {
        this.___ClearMessage(message);
        throw exception;
      }
    }
    
    public virtual void EndSendKeys(System.IAsyncResult ___asyncResult) {
      IMessage message = ((IClientAsyncResult)(___asyncResult)).Message;
      try {
      }
      finally {
        this.___ClearMessage(message);
      }
    }
    
    public virtual System.Threading.Tasks.Task SendKeysAsync(string Keys) {
      System.IAsyncResult asyncResult = BeginSendKeys(Keys, null, null);
      return System.Threading.Tasks.Task.Factory.FromAsync(asyncResult, EndSendKeys);
    }
  }
  
  /// <summary>
  /// Static factory: each overload builds a new KioskService_AsyncProxy through the matching
  /// constructor and returns it typed as IKioskService_Async. No overload takes an interfaceName,
  /// so the constructors that do are reached only by constructing the proxy directly.
  /// </summary>
  public class CoKioskServiceAsync {
    
    public static IKioskService_Async Create(IMessage message, IClientChannel clientChannel) {
      return new KioskService_AsyncProxy(message, clientChannel);
    }
    
    public static IKioskService_Async Create(IRemoteService remoteService) {
      return new KioskService_AsyncProxy(remoteService);
    }
    
    public static IKioskService_Async Create(System.Uri uri) {
      return new KioskService_AsyncProxy(uri);
    }
    
    public static IKioskService_Async Create(string url) {
      return new KioskService_AsyncProxy(url);
    }
  }
}
