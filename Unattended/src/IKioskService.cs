// The kiosk service and its event sink: the interfaces that the generated KioskService_Proxy implements
// and KioskEventSink_EventSinkInvoker calls (Unattended.cs).
namespace Unattended
{
  using System;
  using RemObjects.SDK.Types;

  /// <summary>
  /// Calls made through the service: login and logout by station name, station input such as steps,
  /// keys, card and credit card data and the signature image, and queries whose results are the
  /// station names, the weight as text and a ping result.
  /// </summary>
  public interface IKioskService
  {
    void CardScanned(int SiteCode, int AccessCode);
    void CompleteStep(string Entry);
    void Confirmed();
    string[] GetStationList();
    string GetWeight();
    bool Login(string Station);
    void LogOut();
    bool Ping();
    void ProcessCreditCard(string Track1, string Track2, string Track3);
    void Reset();
    void SaveSignature(Binary Signature);
    void SendKeys(string Keys);
  }

  /// <summary>
  /// Events sent back to a station: prompts and screens with their captions and items, plus print
  /// data with its file name and date, named outputs switched on or off, key strings, the version,
  /// a reset and weight changes as text.
  /// </summary>
  public interface IKioskEventSink
  {
    void OnConfirm(string Caption, ListItem[] Items);
    void OnCreditCard(string Caption);
    void OnGallery(string Caption, GalleryItem[] Items);
    void OnGetInput(string Input);
    void OnIdle(string Caption);
    void OnKeys(string Keys);
    void OnList(string Caption, ListItem[] Items);
    void OnMenu(MenuItem[] Items);
    void OnMessageDialog(string Caption, string Text, MenuItem[] Buttons);
    void OnNumberPrompt(string Caption, string DefaultValue);
    void OnPrint(Binary Data, string FileName, DateTime Date);
    void OnSetOutput(string Output, bool State);
    void OnSignature(string Caption);
    void OnStationReset();
    void OnStringPrompt(string Caption, string DefaultValue);
    void OnVersion(string Version);
    void OnWeightChange(string Weight);
  }
}
