/*
 * Adapts SerialPort to ISerialPort, re-raising its error and pin events with the library's own
 * argument types and delivering received bytes to an ISerialDataReceiver. Enable opens the port
 * and either starts a background loop reading BaseStream or, in traditional mode, relies on the
 * DataReceived handler; Disable cancels and awaits that loop before closing. Both hold one
 * semaphore, and after three consecutive read failures the loop switches itself to the
 * DataReceived handler. Both read paths fill the same 4096-byte buffer.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace SELVEREN.Common.IO.Ports
{
  /// <summary>
  ///   Wrapper class to turn a <see cref="System.IO.Ports.SerialPort"/> into
  ///   a <see cref="ISerialPort"/>
  /// </summary>
  public sealed class SerialPortWrapper : SerialPort, ISerialPort, IDisposable, IAsyncDisposable
  {
    /// <summary>
    /// Reused for every read, so the span handed to the receiver is only valid until the next read
    /// fills the buffer again.
    /// </summary>
    private readonly byte[] _buffer = new byte[4096];
    private readonly SELVEREN.Common.Logging.ILogger _logger;
    private readonly SemaphoreSlim _portSemaphore = new SemaphoreSlim(1, 1);
    private readonly bool _useTraditionalEvents;
    private ISerialDataReceiver _dataReceiver;
    private bool _disposed;
    /// <summary>
    /// Consecutive read failures of the loop; a successful read resets it to 0, and -1 marks that
    /// reading has moved to the DataReceived handler.
    /// </summary>
    private int _readErrorCount;
    private CancellationTokenSource _portReadCancellationSource;
    private Task _readtask;
    public string[] SerialPortNames => SerialPort.GetPortNames();
    string ISerialPort.PortName
    {
      get => PortName;
      set => PortName = value;
    }
    int ISerialPort.BaudRate
    {
      get => BaudRate;
      set => BaudRate = value;
    }
    bool ISerialPort.IsOpen => IsOpen;
    bool ISerialPort.CDHolding => CDHolding;
    bool ISerialPort.BreakState => BreakState;
    /// <summary>
    /// Hide the base events so subscribers receive the converted argument types raised by the
    /// handlers below.
    /// </summary>
    public new event EventHandler<SerialPortErrorReceivedEventArgs> ErrorReceived;
    public new event EventHandler<SerialPortPinChangedEventArgs> PinChanged;
    public event EventHandler<SerialPortChangedEventArgs> PortChanged;
    public SerialPortWrapper(SELVEREN.Common.Logging.ILogger logger)
    {
      _logger = logger;
      base.ErrorReceived += WhenErrorReceived;
      base.PinChanged += WhenPinChanges;
    }

    public SerialPortWrapper(bool useTraditionalEvents, SELVEREN.Common.Logging.ILogger logger) : this(logger)
    {
      _useTraditionalEvents = useTraditionalEvents;
      if (_useTraditionalEvents)
      {
        // The receiver is set only in Enable, so bytes that arrive before it are read by the
        // handler and dropped.
        DataReceived += WhenDataReceived;
      }
    }

    public async Task Disable()
    {
      await _portSemaphore.WaitAsync().ConfigureAwait(false);
      try
      {
        _logger.Debug("Closing " + PortName);
        // Cancels the read loop so it ends before Close below.
        _portReadCancellationSource?.Cancel();
        _portReadCancellationSource?.Dispose();
        _portReadCancellationSource = null;

        if (_readtask != null)
        {
          try
          {
            // Awaited so the loop has stopped using BaseStream before Close; its failures are
            // logged rather than rethrown, so closing still happens.
            await _readtask.ConfigureAwait(false);

          }
          catch (Exception ex)
          {
            _logger.Error("An error occurred while disabling the serial port", ex);
          }
        }
        Close();
        RaisePortChanged(new SerialPortChangedEventArgs(this, SerialPortChangedEventType.PortOpenChanged, false));
      }
      finally
      {
        _portSemaphore.Release();
      }
    }

    public async Task Enable(ISerialDataReceiver dataReceiver)
    {
      await _portSemaphore.WaitAsync().ConfigureAwait(false);
      try
      {
        _logger.Debug($"Opening {PortName} @ {BaudRate}");
        // SerialPort.Open throws if the port is already open or cannot be opened; the finally
        // still releases the semaphore.
        Open();

        // Force on both lines for maximum power on the bus
        DtrEnable = true;
        RtsEnable = true;
        RaisePortChanged(new SerialPortChangedEventArgs(this, SerialPortChangedEventType.PortOpenChanged, false));

        if (_useTraditionalEvents)
        {
          _dataReceiver = dataReceiver;
          // No read loop in this mode; WhenDataReceived delivers data to the stored receiver.
          return;
        }
        _portReadCancellationSource = new CancellationTokenSource();
        // The loop runs on the thread pool; its task is kept so Disable can await it.
        _readtask = Task.Run(() => ReadFromPort(dataReceiver, _portReadCancellationSource.Token),
           _portReadCancellationSource.Token);
      }
      finally
      {
        _portSemaphore.Release();
      }
    }

    public async Task Write(byte[] data)
    {
      // Writes straight to BaseStream without taking the semaphore.
      await BaseStream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
    }


    /// <summary>
    ///   Traditional handler for the <see cref="SerialPort.DataReceived"/> event.
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">Event arguments</param>
    private void WhenDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      var bytesRead = 0;
      try
      {
        // Reads at most what is pending and at most 4096 bytes: with 6000 bytes pending, 4096 are
        // delivered now and 1904 stay in the port's buffer.
        bytesRead = Read(_buffer, 0, Math.Min(BytesToRead, _buffer.Length));
      }
      catch (Exception)
      {
        // On failure bytesRead stays 0, so nothing is delivered for this event.
        RaiseErrorReceived(new SerialPortErrorReceivedEventArgs(SerialError.ReadFail));
      }


      if (_dataReceiver != null && bytesRead > 0)
      {
        _dataReceiver.ReceiveData(_buffer.AsSpan().Slice(0, bytesRead));
      }
    }

    public async ValueTask DisposeAsync()
    {
      // Stops the read loop and closes the port before the base disposal.
      await Disable().ConfigureAwait(false);
      base.Dispose(true);
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      if (disposing)
      {
        _logger.Debug($"DISPOSING SERIAL PORT {PortName}");
        // Makes later pin-change callbacks return without touching the port.
        _disposed = true;
        base.ErrorReceived -= WhenErrorReceived;
        base.PinChanged -= WhenPinChanges;
      }
    }

    private void WhenPinChanges(object sender, System.IO.Ports.SerialPinChangedEventArgs e)
    {
      // Skips events after disposal or close, since the holding-line properties read below need an
      // open port.
      if (_disposed || !IsOpen)
      {
        return;
      }
      try
      {
        RaisePinChanged(new SerialPortPinChangedEventArgs(ConvertPinType(e.EventType), CDHolding, CtsHolding, DsrHolding));
      }
      catch (IOException)
      {
        RaiseErrorReceived(new SerialPortErrorReceivedEventArgs(SerialError.ReadFail));
      }
      catch (InvalidOperationException ex)
      {
        // Reached when the port closes between the IsOpen check and reading the lines.
        _logger.Error("Port is closed.", ex);
      }
    }

    /// <summary>
    /// One-to-one mapping onto the library enum; an unrecognised value throws on the thread raising
    /// the event.
    /// </summary>
    private static SerialPinChange ConvertPinType(System.IO.Ports.SerialPinChange e)
    {
      switch (e)
      {
        case System.IO.Ports.SerialPinChange.CDChanged:
          return SerialPinChange.CDChanged;

        case System.IO.Ports.SerialPinChange.CtsChanged:
          return SerialPinChange.CtsChanged;

        case System.IO.Ports.SerialPinChange.DsrChanged:
          return SerialPinChange.DsrChanged;

        case System.IO.Ports.SerialPinChange.Break:
          return SerialPinChange.Break;

        case System.IO.Ports.SerialPinChange.Ring:
          return SerialPinChange.Ring;

        default:
          throw new ArgumentOutOfRangeException(nameof(e), e, null);
      }
    }

    private void WhenErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
    {
      RaiseErrorReceived(new SerialPortErrorReceivedEventArgs(ConvertErrorType(e.EventType)));
    }

    private static SerialError ConvertErrorType(System.IO.Ports.SerialError e)
    {
      switch (e)
      {
        case System.IO.Ports.SerialError.RXOver:
          return SerialError.RXOver;

        case System.IO.Ports.SerialError.Overrun:
          return SerialError.Overrun;

        case System.IO.Ports.SerialError.RXParity:
          return SerialError.RXParity;

        case System.IO.Ports.SerialError.Frame:
          return SerialError.Frame;

        case System.IO.Ports.SerialError.TXFull:
          return SerialError.TXFull;

        default:
          throw new ArgumentOutOfRangeException(nameof(e), e, null);
      }
    }

    private void RaiseErrorReceived(SerialPortErrorReceivedEventArgs e)
    {
      ErrorReceived?.Invoke(this, e);
    }

    private void RaisePinChanged(SerialPortPinChangedEventArgs e)
    {
      PinChanged?.Invoke(this, e);
    }

    private async Task ReadFromPort(ISerialDataReceiver dataReceiver, CancellationToken cancellationToken)
    {
      // Runs until Disable cancels the token; a cancellation exception from the read is swallowed
      // so this check ends the loop.
      while (!cancellationToken.IsCancellationRequested)
      {
        try
        {
          var bytesRead = await BaseStream.ReadAsync(_buffer, 0, _buffer.Length, cancellationToken).ConfigureAwait(false);
          if (bytesRead > 0)
          {
            dataReceiver.ReceiveData(_buffer.AsSpan().Slice(0, bytesRead));
          }
          _readErrorCount = 0;
        }
        catch (OperationCanceledException)
        {
          // Silence is golden
        }
        catch (Exception ex)
        {
          // True means the loop must end, either because reading has moved to the DataReceived
          // handler or because Disable cancelled.
          var bailout = await HandleReadError(dataReceiver, ex, cancellationToken);
          if (bailout)
          {
            return;
          }
        }
      }
    }


    private async Task<bool> HandleReadError(ISerialDataReceiver dataReceiver, Exception exception, CancellationToken cancellationToken)
    {
      _logger.Error(exception.Message, exception);
      RaiseErrorReceived(new SerialPortErrorReceivedEventArgs(SerialError.ReadFail));

      // A value of -1 is left alone so it keeps marking the switch already made.
      if (_readErrorCount >= 0)
      {
        _readErrorCount++;
      }

      // Failures one and two return false and the loop reads again; the third, with no successful
      // read between, goes on to switch modes.
      if (_readErrorCount < 3)
      {
        return false;
      }
      try
      {
        // Disable holds the semaphore while it waits for this loop; its cancel ends the loop here.
        await _portSemaphore.WaitAsync(cancellationToken);
      }
      catch (OperationCanceledException)
      {
        return true;
      }
      try
      {
        if (_readErrorCount == -1)
        {
          // Someone reset the counter...
          return true;
        }
        _readErrorCount = -1;
        _logger.Error("Received too many read errors to maintain serial connection via async callbacks");
        _dataReceiver = dataReceiver;
        // From here the same receiver gets data through WhenDataReceived, which uses the buffer
        // now that the loop has returned.
        DataReceived += WhenDataReceived;
        return true;
      }
      finally
      {
        _portSemaphore.Release();
      }
    }

    private void RaisePortChanged(SerialPortChangedEventArgs e)
    {
      PortChanged?.Invoke(this, e);
    }

    private async Task WriteAsync(string text)
    {
      if (text == null)
      {
        throw new ArgumentNullException(nameof(text));
      }

      if (text.Length == 0)
      {
        return;
      }
      // Uses the port's Encoding, ASCII unless changed.
      var buffer = Encoding.GetBytes(text);
      // Cancels after WriteTimeout milliseconds; the SerialPort default of -1 gives a source that
      // never cancels.
      using var tokenSource = new CancellationTokenSource(WriteTimeout);
      await BaseStream.WriteAsync(buffer, 0, buffer.Length, tokenSource.Token).ConfigureAwait(false);
    }

    async Task ISerialPort.Write(string text)
    {
      await WriteAsync(text).ConfigureAwait(false);
    }
  }
}
