/*
 * Holds settings for receiving a message. Subject, sender and recipient sit in three buffers of a
 * nested state object whose Slot holds the priority, while body, attachment and a plain retry
 * count are direct fields. Each getter and setter reads or writes one value, and Clone returns a
 * shallow copy.
 */
using System;
using System.Data.Common;


namespace QuadeRix {
internal sealed class ReceiveOptions  :  ICloneable {

  // Fields
  TextBuffer2 body;
  TextBuffer2 attachment;
  int retryCount;
  MelmeTro.pub.ReceiveMDN_rsb.ReceiveMdnState state;

  // Constructors
  public ReceiveOptions() {
    // The nested state object is created first, so its three items can be assigned and every
    // buffer exists before any getter or setter reaches it.
    state = new MelmeTro.pub.ReceiveMDN_rsb.ReceiveMdnState();
    state.FirstItem = new TextBuffer2();
    state.SecondItem = new TextBuffer2();
    state.ThirdItem = new TextBuffer2();
    body = new TextBuffer2();
    attachment = new TextBuffer2();
  }

  /// <summary>
  /// Argument order differs from storage: sender goes to SecondItem, recipient to ThirdItem,
  /// subject to FirstItem and priority to state.Slot.
  /// </summary>
  public ReceiveOptions(int retries, string sender, string recipient, int priority, string subject, string attachmentText, string bodyText) {
    state = new MelmeTro.pub.ReceiveMDN_rsb.ReceiveMdnState();
    state.FirstItem = new TextBuffer2();
    state.SecondItem = new TextBuffer2();
    state.ThirdItem = new TextBuffer2();
    body = new TextBuffer2();
    attachment = new TextBuffer2();
    retryCount = retries;
    state.SecondItem.Set(sender);
    state.ThirdItem.Set(recipient);
    int slot = priority;
    state.Slot = slot;
    state.FirstItem.Set(subject);
    attachment.Set(attachmentText);
    body.Set(bodyText);
  }


  // Methods
  public string GetSubject() {
    return (string) state.FirstItem.GetText();
  }

  public string GetSender() {
    return (string) state.SecondItem.GetText();
  }

  public string GetRecipient() {
    // Uses as, so a non-string result becomes null, whereas the casting getters such as GetSubject
    // throw InvalidCastException.
    return (state.ThirdItem.GetText() as string);
  }

  public string GetBody() {
    return (string) body.GetText();
  }

  public string GetAttachment() {
    return (string) attachment.GetText();
  }

  public int GetRetryCount() {
    // Without the full constructor or SetRetryCount this is 0, the default for an int field.
    return retryCount;
  }

  public int GetPriority() {
    return state.Slot;
  }

  public void SetSubject(string value) {
    state.FirstItem.Set(value);
  }

  public void SetSender(string value) {
    state.SecondItem.Set(value);
  }

  public void SetRecipient(string value) {
    state.ThirdItem.Set(value);
  }

  public void SetBody(string value) {
    body.Set(value);
  }

  public void SetAttachment(string value) {
    attachment.Set(value);
  }

  public void SetRetryCount(int value) {
    retryCount = value;
  }

  public void SetPriority(int value) {
    state.Slot = value;
  }

  /// <summary>
  /// MemberwiseClone copies field values only, so retryCount is independent in the copy but
  /// reference fields still point at the original's objects.
  /// </summary>
  public object Clone() {
    return MemberwiseClone();
  }
}
}
