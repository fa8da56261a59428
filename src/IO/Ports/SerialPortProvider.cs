/*
 * Creates SerialPortWrapper instances sharing one required logger, and lists the serial port names
 * the system reports.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using SELVEREN.Common.Logging;

namespace SELVEREN.Common.IO.Ports
{
  public class SerialPortProvider : ISerialPortProvider
  {
    private readonly ILogger _logger;

    public SerialPortProvider(ILogger logger)
    {
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Each call returns a new wrapper that is not yet open.
    /// </summary>
    public ISerialPort GetPort(bool useTraditionalEvents = false)
    {
      return new SerialPortWrapper(useTraditionalEvents, _logger);
    }

    public IEnumerable<string> GetPortNames()
    {
      return SerialPort.GetPortNames();
    }
  }
}
