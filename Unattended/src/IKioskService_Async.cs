/*
 * Declares the asynchronous client contract for a RemObjects SDK remote service, offering every
 * operation in two shapes: a Begin/End pair following the .NET IAsyncResult pattern and a
 * Task-returning method for await. Begin starts the call and returns an IAsyncResult. The matching
 * End, given that same object, completes the call and yields any return value. Operations with no
 * result have a void End and a plain Task.
 */
using System;
using RemObjects.SDK;
using RemObjects.SDK.Types;
namespace Unattended {
  /// <summary>
  /// Extends the SDK's base async service interface, so an implementation must also meet that
  /// contract's members.
  /// </summary>
  public interface IKioskService_Async : RemObjects.SDK.IROService_Async {
    /// <summary>
    /// The callback runs when the call finishes, and userData comes back through the IAsyncResult's
    /// AsyncState, which lets one callback tell concurrent calls apart.
    /// </summary>
    System.IAsyncResult BeginCardScanned(int SiteCode, int AccessCode, System.AsyncCallback ___callback, object ___userData);
    void EndCardScanned(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task CardScannedAsync(int SiteCode, int AccessCode);
    System.IAsyncResult BeginCompleteStep(string Entry, System.AsyncCallback ___callback, object ___userData);
    void EndCompleteStep(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task CompleteStepAsync(string Entry);
    System.IAsyncResult BeginConfirmed(System.AsyncCallback ___callback, object ___userData);
    void EndConfirmed(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task ConfirmedAsync();
    System.IAsyncResult BeginGetStationList(System.AsyncCallback ___callback, object ___userData);
    /// <summary>
    /// Each End pairs only with the IAsyncResult that its own Begin returned.
    /// </summary>
    string[] EndGetStationList(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task<string[]> GetStationListAsync();
    System.IAsyncResult BeginGetWeight(System.AsyncCallback ___callback, object ___userData);
    string EndGetWeight(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task<string> GetWeightAsync();
    System.IAsyncResult BeginLogin(string Station, System.AsyncCallback ___callback, object ___userData);
    bool EndLogin(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task<bool> LoginAsync(string Station);
    System.IAsyncResult BeginLogOut(System.AsyncCallback ___callback, object ___userData);
    void EndLogOut(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task LogOutAsync();
    System.IAsyncResult BeginPing(System.AsyncCallback ___callback, object ___userData);
    bool EndPing(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task<bool> PingAsync();
    /// <summary>
    /// The three track strings go out in one call, and the Task form carries no value.
    /// </summary>
    System.IAsyncResult BeginProcessCreditCard(string Track1, string Track2, string Track3, System.AsyncCallback ___callback, object ___userData);
    void EndProcessCreditCard(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task ProcessCreditCardAsync(string Track1, string Track2, string Track3);
    System.IAsyncResult BeginReset(System.AsyncCallback ___callback, object ___userData);
    void EndReset(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task ResetAsync();
    /// <summary>
    /// Binary is the SDK's own data container rather than a byte array, so callers must wrap
    /// signature bytes in it before sending.
    /// </summary>
    System.IAsyncResult BeginSaveSignature(RemObjects.SDK.Types.Binary Signature, System.AsyncCallback ___callback, object ___userData);
    void EndSaveSignature(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task SaveSignatureAsync(RemObjects.SDK.Types.Binary Signature);
    System.IAsyncResult BeginSendKeys(string Keys, System.AsyncCallback ___callback, object ___userData);
    void EndSendKeys(System.IAsyncResult ___asyncResult);
    System.Threading.Tasks.Task SendKeysAsync(string Keys);
  }
}
