namespace SyleNia {
  /// <summary>
  /// State of a single connection
  /// </summary>
  internal sealed class ConnectionState {
    public ConnectionHandle Handle;
    private int _index;
    private bool _active;
    private AppConstants.Timestamp _sequence;

    public ConnectionState() {
      _sequence = new AppConstants.Timestamp();
      _active = false;
      // The sequence starts at zero, matching what Activate resets it to.
      _sequence.Ticks = 0L;
    }

    // opens a new connection for the specified value
    public void OpenConnection(int value) {
      Handle = ConnectionHandle.Z(value);
    }

    // replaces the connection with the one derived from the specified handle
    public void ReplaceConnection(ConnectionHandle handle) {
      Handle = handle.CG();
    }

    public int GetIndex() {
      return _index;
    }

    public void SetIndex(int index) {
      _index = index;
    }

    // marks the state as active and restarts the sequence
    public void Activate() {
      _active = true;
      // Restarting here means the first NextSequence after activation returns 0.
      _sequence.Ticks = 0L;
    }

    public bool IsActive() {
      return _active;
    }

    // returns the current sequence number and advances it
    public long NextSequence() {
      // Post-increment: returns the current value, then advances, so calls yield 0, 1, 2 and so
      // on.
      return _sequence.Ticks++;
    }

    public void Send(byte[] data) {
      Handle.g(data);
    }

    public void SendPair(byte[] first, byte[] second) {
      Handle.U(first, second);
    }
  }
}
