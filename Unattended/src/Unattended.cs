/*
 * Defines the client side of a remote kiosk interface built on the RemObjects SDK. Three
 * serializable item types carry a caption, a value and, for two of them, an image. Event-sink
 * invokers unpack incoming kiosk events and forward them to registered handlers, and a proxy packs
 * outgoing service calls into messages. Each item type is created empty by its activator, filled
 * by ReadComplex when it arrives inside an event or result, and streamed by WriteComplex when it
 * is sent. Events enter through the Invoke_ methods, while calls leave through KioskService_Proxy,
 * normally obtained from the CoKioskService factory.
 */
namespace Unattended
{
  using System;
  using System.Reflection;
  using System.ComponentModel;
  using RemObjects.SDK;
  using RemObjects.SDK.Types;

  /// <summary>
  /// An item with a caption, a value and an image payload, passed to gallery handlers as an array.
  /// The Remotable attribute names GalleryItem_Activator as the factory, so deserialization gets an
  /// empty instance and then fills it through ReadComplex.
  /// </summary>
  [Serializable]
  [Remotable(ActivatorClass=typeof(GalleryItem_Activator))]
  [Obfuscation(Exclude=true)]
  public class GalleryItem : ComplexType
  {
    /// <summary>
    /// Backing fields are reached only through the properties, so every change made through them
    /// raises a property-changed notification.
    /// </summary>
    string ___Caption;
    string ___Value;
  
    /// <summary>
    /// Caption is streamed as an ANSI string by ReadComplex and WriteComplex below, not through its
    /// own accessor logic.
    /// </summary>
    [StreamAs(StreamingFormat.NullTerminated)]
    public virtual string Caption
    {
      get
      {
        return ___Caption;
      }
      set
      {
        ___Caption = value;
        // The notification name is a plain string, so renaming the property also requires changing
        // this literal, or listeners bound to "Caption" stop hearing about updates.
        TriggerPropertyChanged("Caption");
      }
    }
  
    [StreamAs(StreamingFormat.NullTerminated)]
    public virtual string Value
    {
      get
      {
        return ___Value;
      }
      set
      {
        ___Value = value;
        TriggerPropertyChanged("Value");
      }
    }
  
    /// <summary>
    /// Image is declared after the string fields but is not always streamed last; see the branch in
    /// ReadComplex.
    /// </summary>
    Binary ___Image;
  
    public virtual Binary Image
    {
      get
      {
        return ___Image;
      }
      set
      {
        ___Image = value;
        TriggerPropertyChanged("Image");
      }
    }
  
    /// <summary>
    /// Field order depends on the serializer. With RecordStrictOrder set, fields follow declaration
    /// order (Caption, Value, Image). Otherwise they follow alphabetical name order (Caption,
    /// Image, Value). Each branch must match the same branch in WriteComplex field for field, or a
    /// value is read into the wrong property.
    /// </summary>
    public override void ReadComplex(Serializer serializer)
    {
      if (serializer.RecordStrictOrder)
      {
        Caption = serializer.ReadAnsiString("Caption");
        Value = serializer.ReadAnsiString("Value");
        // Image comes back as a Binary in native format, which is the form WriteComplex uses, so
        // the cast matches what the writer sent.
        Image = (Binary)serializer.Read("Image", typeof(Binary), StreamingFormat.Native);
      }
      else
      {
        Caption = serializer.ReadAnsiString("Caption");
        Image = (Binary)serializer.Read("Image", typeof(Binary), StreamingFormat.Native);
        Value = serializer.ReadAnsiString("Value");
      }
    }
  
    /// <summary>
    /// Mirror of ReadComplex. A new field has to be added to both branches here and to both
    /// branches there, in the same relative position.
    /// </summary>
    public override void WriteComplex(Serializer serializer)
    {
      if (serializer.RecordStrictOrder)
      {
        serializer.WriteAnsiString("Caption", Caption);
        serializer.WriteAnsiString("Value", Value);
        serializer.Write("Image", Image, typeof(Binary), StreamingFormat.Native);
      }
      else
      {
        serializer.WriteAnsiString("Caption", Caption);
        serializer.Write("Image", Image, typeof(Binary), StreamingFormat.Native);
        serializer.WriteAnsiString("Value", Value);
      }
    }
  }
  
  /// <summary>
  /// Factory the remoting layer calls through ITypeActivator to obtain a blank GalleryItem before
  /// reading its fields.
  /// </summary>
  [Obfuscation(Exclude=true, ApplyToMembers=false)]
  public class GalleryItem_Activator : ITypeActivator
  {
    public GalleryItem_Activator()
    {
    }
  
    public object CreateInstance()
    {
      return new GalleryItem();
    }
  }
  
  /// <summary>
  /// Caption and value pair used for list and confirmation events. Unlike GalleryItem and MenuItem,
  /// it has no image.
  /// </summary>
  [Serializable]
  [Remotable(ActivatorClass=typeof(ListItem_Activator))]
  [Obfuscation(Exclude=true)]
  public class ListItem : ComplexType
  {
    string ___Caption;
    string ___Value;
  
    [StreamAs(StreamingFormat.NullTerminated)]
    public virtual string Caption
    {
      get
      {
        return ___Caption;
      }
      set
      {
        ___Caption = value;
        TriggerPropertyChanged("Caption");
      }
    }
  
    [StreamAs(StreamingFormat.NullTerminated)]
    public virtual string Value
    {
      get
      {
        return ___Value;
      }
      set
      {
        ___Value = value;
        TriggerPropertyChanged("Value");
      }
    }
  
    /// <summary>
    /// Both branches read Caption then Value, because with only these two names declaration order
    /// and alphabetical order coincide. If a field is added, the two branches may start to differ,
    /// as they do in GalleryItem.
    /// </summary>
    public override void ReadComplex(Serializer serializer)
    {
      if (serializer.RecordStrictOrder)
      {
        Caption = serializer.ReadAnsiString("Caption");
        Value = serializer.ReadAnsiString("Value");
      }
      else
      {
        Caption = serializer.ReadAnsiString("Caption");
        Value = serializer.ReadAnsiString("Value");
      }
    }
  
    /// <summary>
    /// Writes in the same order ReadComplex reads, for both settings of RecordStrictOrder.
    /// </summary>
    public override void WriteComplex(Serializer serializer)
    {
      if (serializer.RecordStrictOrder)
      {
        serializer.WriteAnsiString("Caption", Caption);
        serializer.WriteAnsiString("Value", Value);
      }
      else
      {
        serializer.WriteAnsiString("Caption", Caption);
        serializer.WriteAnsiString("Value", Value);
      }
    }
  }
  
  /// <summary>
  /// Supplies empty ListItem instances for arrays such as the Items parameter of OnList and
  /// OnConfirm.
  /// </summary>
  [Obfuscation(Exclude=true, ApplyToMembers=false)]
  public class ListItem_Activator : ITypeActivator
  {
    public ListItem_Activator()
    {
    }
  
    public object CreateInstance()
    {
      return new ListItem();
    }
  }
  
  /// <summary>
  /// Same shape and streaming rules as GalleryItem. It is used for menu entries and also for the
  /// buttons of a message dialog.
  /// </summary>
  [Serializable]
  [Remotable(ActivatorClass=typeof(MenuItem_Activator))]
  [Obfuscation(Exclude=true)]
  public class MenuItem : ComplexType
  {
    string ___Caption;
    string ___Value;
  
    [StreamAs(StreamingFormat.NullTerminated)]
    public virtual string Caption
    {
      get
      {
        return ___Caption;
      }
      set
      {
        ___Caption = value;
        TriggerPropertyChanged("Caption");
      }
    }
  
    [StreamAs(StreamingFormat.NullTerminated)]
    public virtual string Value
    {
      get
      {
        return ___Value;
      }
      set
      {
        ___Value = value;
        TriggerPropertyChanged("Value");
      }
    }
  
    Binary ___Image;
  
    public virtual Binary Image
    {
      get
      {
        return ___Image;
      }
      set
      {
        ___Image = value;
        TriggerPropertyChanged("Image");
      }
    }
  
    /// <summary>
    /// Strict order is Caption, Value, Image, while non-strict order is Caption, Image, Value. This
    /// matches WriteComplex branch for branch.
    /// </summary>
    public override void ReadComplex(Serializer serializer)
    {
      if (serializer.RecordStrictOrder)
      {
        Caption = serializer.ReadAnsiString("Caption");
        Value = serializer.ReadAnsiString("Value");
        Image = (Binary)serializer.Read("Image", typeof(Binary), StreamingFormat.Native);
      }
      else
      {
        Caption = serializer.ReadAnsiString("Caption");
        Image = (Binary)serializer.Read("Image", typeof(Binary), StreamingFormat.Native);
        Value = serializer.ReadAnsiString("Value");
      }
    }
  
    public override void WriteComplex(Serializer serializer)
    {
      if (serializer.RecordStrictOrder)
      {
        serializer.WriteAnsiString("Caption", Caption);
        serializer.WriteAnsiString("Value", Value);
        serializer.Write("Image", Image, typeof(Binary), StreamingFormat.Native);
      }
      else
      {
        serializer.WriteAnsiString("Caption", Caption);
        serializer.Write("Image", Image, typeof(Binary), StreamingFormat.Native);
        serializer.WriteAnsiString("Value", Value);
      }
    }
  }
  
  /// <summary>
  /// Creates blank MenuItem instances for the Items of OnMenu and the Buttons of OnMessageDialog.
  /// </summary>
  [Obfuscation(Exclude=true, ApplyToMembers=false)]
  public class MenuItem_Activator : ITypeActivator
  {
    public MenuItem_Activator()
    {
    }
  
    public object CreateInstance()
    {
      return new MenuItem();
    }
  }

  /// <summary>
  /// Each static Invoke_ method handles one incoming event. It reads the event's parameters from
  /// the message by name, then calls the same method on every registered handler in index order. A
  /// handler that is not an IKioskEventSink makes the cast throw, and an exception from any handler
  /// stops the loop, so later handlers miss that event.
  /// </summary>
  [Obfuscation(Exclude=true)]
  public class KioskEventSink_EventSinkInvoker : EventSinkInvoker
  {
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnConfirm(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      // The disposer holds the one deserialized array this event owns, and the finally block
      // releases it after the handlers return or throw. Handlers should therefore copy anything
      // they need beyond the call.
      ObjectDisposer ___disposer = new ObjectDisposer(1);
      
      try
      {
        // Parameters are read in the order the sending side wrote them, which keeps positional
        // message formats aligned.
        var Caption = ___message.ReadAnsiString("Caption");
        var Items = (ListItem[])___message.Read("Items", typeof(ListItem[]), StreamingFormat.Native);
        ___disposer.Add(Items);
        var ___i = 0;
        while (___i < ___handlers.Count)
        {
          ((IKioskEventSink)___handlers[___i]).OnConfirm(Caption, Items);
          ++___i;
        }
      }
      finally
      {
        ___disposer.Dispose();
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnCreditCard(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      // No complex values are read here, so no disposer or try/finally is needed.
      var Caption = ___message.ReadAnsiString("Caption");
      var ___i = 0;
      while (___i < ___handlers.Count)
      {
        ((IKioskEventSink)___handlers[___i]).OnCreditCard(Caption);
        ++___i;
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnGallery(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      ObjectDisposer ___disposer = new ObjectDisposer(1);
      
      try
      {
        var Caption = ___message.ReadAnsiString("Caption");
        // The returned array holds GalleryItem objects built by GalleryItem_Activator and filled
        // by their ReadComplex.
        var Items = (GalleryItem[])___message.Read("Items", typeof(GalleryItem[]), StreamingFormat.Native);
        ___disposer.Add(Items);
        var ___i = 0;
        while (___i < ___handlers.Count)
        {
          ((IKioskEventSink)___handlers[___i]).OnGallery(Caption, Items);
          ++___i;
        }
      }
      finally
      {
        ___disposer.Dispose();
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnGetInput(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      var Input = ___message.ReadAnsiString("Input");
      var ___i = 0;
      while (___i < ___handlers.Count)
      {
        ((IKioskEventSink)___handlers[___i]).OnGetInput(Input);
        ++___i;
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnIdle(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      var Caption = ___message.ReadAnsiString("Caption");
      var ___i = 0;
      while (___i < ___handlers.Count)
      {
        ((IKioskEventSink)___handlers[___i]).OnIdle(Caption);
        ++___i;
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnKeys(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      var Keys = ___message.ReadAnsiString("Keys");
      var ___i = 0;
      while (___i < ___handlers.Count)
      {
        ((IKioskEventSink)___handlers[___i]).OnKeys(Keys);
        ++___i;
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnList(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      ObjectDisposer ___disposer = new ObjectDisposer(1);
      
      try
      {
        var Caption = ___message.ReadAnsiString("Caption");
        // Reads the same ListItem array type as Invoke_OnConfirm; only the handler method called
        // differs.
        var Items = (ListItem[])___message.Read("Items", typeof(ListItem[]), StreamingFormat.Native);
        ___disposer.Add(Items);
        var ___i = 0;
        while (___i < ___handlers.Count)
        {
          ((IKioskEventSink)___handlers[___i]).OnList(Caption, Items);
          ++___i;
        }
      }
      finally
      {
        ___disposer.Dispose();
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnMenu(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      ObjectDisposer ___disposer = new ObjectDisposer(1);
      
      try
      {
        // The only parameter is the item array, so nothing precedes it in the message.
        var Items = (MenuItem[])___message.Read("Items", typeof(MenuItem[]), StreamingFormat.Native);
        ___disposer.Add(Items);
        var ___i = 0;
        while (___i < ___handlers.Count)
        {
          ((IKioskEventSink)___handlers[___i]).OnMenu(Items);
          ++___i;
        }
      }
      finally
      {
        ___disposer.Dispose();
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnMessageDialog(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      ObjectDisposer ___disposer = new ObjectDisposer(1);
      
      try
      {
        var Caption = ___message.ReadAnsiString("Caption");
        var Text = ___message.ReadAnsiString("Text");
        // Dialog buttons reuse MenuItem, so each button can carry a caption, a value and an image.
        var Buttons = (MenuItem[])___message.Read("Buttons", typeof(MenuItem[]), StreamingFormat.Native);
        ___disposer.Add(Buttons);
        var ___i = 0;
        while (___i < ___handlers.Count)
        {
          ((IKioskEventSink)___handlers[___i]).OnMessageDialog(Caption, Text, Buttons);
          ++___i;
        }
      }
      finally
      {
        ___disposer.Dispose();
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnNumberPrompt(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      var Caption = ___message.ReadAnsiString("Caption");
      var DefaultValue = ___message.ReadAnsiString("DefaultValue");
      var ___i = 0;
      while (___i < ___handlers.Count)
      {
        ((IKioskEventSink)___handlers[___i]).OnNumberPrompt(Caption, DefaultValue);
        ++___i;
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnPrint(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      ObjectDisposer ___disposer = new ObjectDisposer(1);
      
      try
      {
        // Data is read first, then FileName and Date. It is registered with the disposer only once
        // all three reads have finished.
        var Data = (Binary)___message.Read("Data", typeof(Binary), StreamingFormat.Native);
        var FileName = ___message.ReadAnsiString("FileName");
        var Date = ___message.ReadDateTime("Date");
        ___disposer.Add(Data);
        var ___i = 0;
        while (___i < ___handlers.Count)
        {
          ((IKioskEventSink)___handlers[___i]).OnPrint(Data, FileName, Date);
          ++___i;
        }
      }
      finally
      {
        ___disposer.Dispose();
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnSetOutput(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      var Output = ___message.ReadAnsiString("Output");
      // State is the only Boolean event parameter, read after the Output name.
      var State = ___message.ReadBoolean("State");
      var ___i = 0;
      while (___i < ___handlers.Count)
      {
        ((IKioskEventSink)___handlers[___i]).OnSetOutput(Output, State);
        ++___i;
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnSignature(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      var Caption = ___message.ReadAnsiString("Caption");
      var ___i = 0;
      while (___i < ___handlers.Count)
      {
        ((IKioskEventSink)___handlers[___i]).OnSignature(Caption);
        ++___i;
      }
    }
    
    /// <summary>
    /// The event has no parameters, so the message is not read at all; each handler is simply
    /// notified.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnStationReset(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      var ___i = 0;
      while (___i < ___handlers.Count)
      {
        ((IKioskEventSink)___handlers[___i]).OnStationReset();
        ++___i;
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnStringPrompt(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      var Caption = ___message.ReadAnsiString("Caption");
      var DefaultValue = ___message.ReadAnsiString("DefaultValue");
      var ___i = 0;
      while (___i < ___handlers.Count)
      {
        ((IKioskEventSink)___handlers[___i]).OnStringPrompt(Caption, DefaultValue);
        ++___i;
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnVersion(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      // The version text arrives as a single ANSI string.
      var Version = ___message.ReadAnsiString("Version");
      var ___i = 0;
      while (___i < ___handlers.Count)
      {
        ((IKioskEventSink)___handlers[___i]).OnVersion(Version);
        ++___i;
      }
    }
    
    [Obfuscation(Exclude=true)]
    public static void Invoke_OnWeightChange(IROEventSinkHandlers ___handlers, IMessage ___message)
    {
      // Weight arrives as a string, not a number, so parsing is left to the handler.
      var Weight = ___message.ReadAnsiString("Weight");
      var ___i = 0;
      while (___i < ___handlers.Count)
      {
        ((IKioskEventSink)___handlers[___i]).OnWeightChange(Weight);
        ++___i;
      }
    }
  }

  /// <summary>
  /// Client-side implementation of IKioskService. Every call follows the same sequence: get a
  /// message, initialize it as a request naming the "Unattended" library, the active interface and
  /// the method, write the arguments, finalize it, and dispatch it over ClientChannel. Methods that
  /// return a value then read "Result" from the same message.
  /// </summary>
  public class KioskService_Proxy : Proxy, IKioskService
  {
    public KioskService_Proxy(IMessage message, IClientChannel clientChannel) : base(message, clientChannel)
    {
    }

    /// <summary>
    /// Overloads that take interfaceName pass it to the base class along with the transport
    /// objects. The rest pass only the channel, the remote service or the address.
    /// </summary>
    public KioskService_Proxy(IMessage message, IClientChannel clientChannel, string interfaceName) : base(message, clientChannel, interfaceName)
    {
    }

    public KioskService_Proxy(IRemoteService remoteService) : base(remoteService)
    {
    }

    public KioskService_Proxy(IRemoteService remoteService, string interfaceName) : base(remoteService, interfaceName)
    {
    }

    public KioskService_Proxy(Uri uri) : base(uri)
    {
    }

    public KioskService_Proxy(String url) : base(url)
    {
    }

    /// <summary>
    /// The fixed interface name this proxy reports. Requests themselves use ActiveInterfaceName,
    /// which comes from the base class.
    /// </summary>
    public override string InterfaceName
    {
      get
      {
        return "KioskService";
      }
    }

    public virtual void CardScanned(int SiteCode, int AccessCode)
    {
      // A message is obtained per call, and the finally block hands it back through
      // ___ClearMessage even when writing or dispatching throws.
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "CardScanned");
        // Both codes are written as 32-bit integers, in the same order as the parameters.
        ___message.WriteInt32("SiteCode", SiteCode);
        ___message.WriteInt32("AccessCode", AccessCode);
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
    
    public virtual void CompleteStep(string Entry)
    {
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "CompleteStep");
        ___message.WriteAnsiString("Entry", Entry);
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
    
    public virtual void Confirmed()
    {
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "Confirmed");
        ___message.FinalizeMessage();
        // A call with no arguments still sends a finalized request naming the method.
        ClientChannel.Dispatch(___message);
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
    
    public virtual string[] GetStationList()
    {
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "GetStationList");
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
        // The result must be read inside the try block, because the finally block clears the
        // message before the method returns. The string array is read in null-terminated format.
        return (string[])___message.Read("Result", typeof(string[]), StreamingFormat.NullTerminated);
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
    
    public virtual string GetWeight()
    {
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "GetWeight");
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
        // As with GetStationList, the response sits in the same message object that carried the
        // request.
        return ___message.ReadAnsiString("Result");
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
    
    public virtual bool Login(string Station)
    {
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "Login");
        ___message.WriteAnsiString("Station", Station);
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
        // The Boolean result comes back under the name "Result", the name every value-returning
        // method here reads.
        return ___message.ReadBoolean("Result");
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
    
    public virtual void LogOut()
    {
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "LogOut");
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
    
    public virtual bool Ping()
    {
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "Ping");
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
        // Same pattern as Login but with no arguments; the returned Boolean is the server's reply.
        return ___message.ReadBoolean("Result");
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
    
    public virtual void ProcessCreditCard(string Track1, string Track2, string Track3)
    {
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "ProcessCreditCard");
        // The three track strings are written in order, one ANSI string each. Nothing is read
        // back.
        ___message.WriteAnsiString("Track1", Track1);
        ___message.WriteAnsiString("Track2", Track2);
        ___message.WriteAnsiString("Track3", Track3);
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
    
    public virtual void Reset()
    {
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "Reset");
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
    
    public virtual void SaveSignature(Binary Signature)
    {
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "SaveSignature");
        // The signature bytes go out as a Binary in native format, the form the item types use for
        // images.
        ___message.Write("Signature", Signature, typeof(Binary), StreamingFormat.Native);
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
    
    public virtual void SendKeys(string Keys)
    {
      IMessage ___message = ___GetMessage();
      try
      {
        ___message.InitializeRequestMessage(ClientChannel, "Unattended", ActiveInterfaceName, "SendKeys");
        // Keys is sent as one ANSI string, matching the Keys parameter the OnKeys event delivers.
        ___message.WriteAnsiString("Keys", Keys);
        ___message.FinalizeMessage();
        ClientChannel.Dispatch(___message);
      }
      finally
      {
        ___ClearMessage(___message);
      }
    }
  }

  /// <summary>
  /// Static factory that returns each new proxy typed as IKioskService, so callers depend only on
  /// the interface. Its four overloads cover the constructors that take no interface name.
  /// </summary>
  public class CoKioskService
  {
    public static IKioskService Create(IMessage message, IClientChannel clientChannel)
    {
      return new KioskService_Proxy(message, clientChannel);
    }

    public static IKioskService Create(IRemoteService remoteService)
    {
      return new KioskService_Proxy(remoteService);
    }

    public static IKioskService Create(Uri uri)
    {
      return new KioskService_Proxy(uri);
    }

    public static IKioskService Create(string url)
    {
      return new KioskService_Proxy(url);
    }
  }
}
