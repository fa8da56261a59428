using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace SELVEREN.Common;

/// <summary>
/// Non-generic factory class for DataChannel&lt;T&gt;. Every factory rejects a null handler before
/// any channel is built, so a failed call leaves nothing to dispose. The error handler may be null;
/// this class passes it on unchanged.
/// </summary>
public sealed class DataChannel
{
    /// <summary>
    /// Create a <see cref="DataChannel{T}"/> with a bounded capacity.
    /// </summary>
    /// <param name="capacity">The maximum capacity of the <see cref="DataChannel{T}"/> to maintain.</param>
    /// <param name="handler">The routine to query data with.</param>
    /// <param name="errorHandler">The routine to handle any exceptions deriving from <paramref name="handler"/></param>
    /// <param name="singleReader">
    /// The routine is set to read messages from the <see cref="Channel"/> on a single reader thread.
    /// </param>
    /// <param name="singleWriter">
    /// The routine sends messages to the <see cref="Channel"/> from a single writer thread.
    /// </param>
    /// <typeparam name="T">The <paramref name="handler"/> delegate parameter type.</typeparam>
    /// <returns>A new <see cref="DataChannel{T}"/> with a newly configured backing <see cref="Channel"/>.</returns>
    public static DataChannel<T> CreateBounded<T>(int capacity,
                                                  Func<T, CancellationToken, Task> handler,
                                                  Action<Exception> errorHandler = null,
                                                  bool singleReader = false,
                                                  bool singleWriter = false)
    {
        // Wait mode applies back-pressure. When the channel is full, WriteAsync does not complete
        // until space frees up, and TryWrite returns false.
        return CreateBounded(handler,
                             errorHandler,
                             capacity,
                             singleReader,
                             singleWriter,
                             BoundedChannelFullMode.Wait);
    }

    /// <summary>
    /// Create a <see cref="DataChannel{T}"/> with a bounded capacity with
    /// <see cref="BoundedChannelFullMode.DropNewest"/>
    /// </summary>
    /// <param name="capacity">The maximum capacity of the <see cref="DataChannel{T}"/> to maintain.</param>
    /// <param name="handler">The routine to query data with.</param>
    /// <param name="errorHandler">The routine to handle any exceptions deriving from <paramref name="handler"/></param>
    /// <param name="singleReader">
    /// The routine is set to read messages from the <see cref="Channel"/> on a single reader thread.
    /// </param>
    /// <param name="singleWriter">
    /// The routine sends messages to the <see cref="Channel"/> from a single writer thread.
    /// </param>
    /// <typeparam name="T">The <paramref name="handler"/> delegate parameter type.</typeparam>
    /// <returns>A new <see cref="DataChannel{T}"/> with a newly configured backing <see cref="Channel"/>.</returns>
    public static DataChannel<T> CreateBoundedWithDropNewest<T>(int capacity,
                                                                Func<T, CancellationToken, Task> handler,
                                                                Action<Exception> errorHandler = null,
                                                                bool singleReader = false,
                                                                bool singleWriter = false)
    {
        // DropNewest removes the most recently queued item to make room, so the item being written
        // is always accepted.
        return CreateBounded(handler,
                             errorHandler,
                             capacity,
                             singleReader,
                             singleWriter,
                             BoundedChannelFullMode.DropNewest);
    }

    /// <summary>
    /// Create a <see cref="DataChannel{T}"/> with a bounded capacity with
    /// <see cref="BoundedChannelFullMode.DropOldest"/>
    /// </summary>
    /// <param name="capacity">The maximum capacity of the <see cref="DataChannel{T}"/> to maintain.</param>
    /// <param name="handler">The routine to query data with.</param>
    /// <param name="errorHandler">The routine to handle any exceptions deriving from <paramref name="handler"/></param>
    /// <param name="singleReader">
    /// The routine is set to read messages from the <see cref="Channel"/> on a single reader thread.
    /// </param>
    /// <param name="singleWriter">
    /// The routine sends messages to the <see cref="Channel"/> from a single writer thread.
    /// </param>
    /// <typeparam name="T">The <paramref name="handler"/> delegate parameter type.</typeparam>
    /// <returns>A new <see cref="DataChannel{T}"/> with a newly configured backing <see cref="Channel"/>.</returns>
    public static DataChannel<T> CreateBoundedWithDropOldest<T>(int capacity,
                                                                Func<T, CancellationToken, Task> handler,
                                                                Action<Exception> errorHandler = null,
                                                                bool singleReader = false,
                                                                bool singleWriter = false)
    {
        // DropOldest removes the item that has waited longest, so a full channel keeps the most
        // recent capacity items.
        return CreateBounded(handler,
                             errorHandler,
                             capacity,
                             singleReader,
                             singleWriter,
                             BoundedChannelFullMode.DropOldest);
    }

    /// <summary>
    /// Create a <see cref="DataChannel{T}"/> with a bounded capacity with
    /// <see cref="BoundedChannelFullMode.DropWrite"/>
    /// </summary>
    /// <param name="capacity">The maximum capacity of the <see cref="DataChannel{T}"/> to maintain.</param>
    /// <param name="handler">The routine to query data with.</param>
    /// <param name="errorHandler">The routine to handle any exceptions deriving from <paramref name="handler"/></param>
    /// <param name="singleReader">
    /// The routine is set to read messages from the <see cref="Channel"/> on a single reader thread.
    /// </param>
    /// <param name="singleWriter">
    /// The routine sends messages to the <see cref="Channel"/> from a single writer thread.
    /// </param>
    /// <typeparam name="T">The <paramref name="handler"/> delegate parameter type.</typeparam>
    /// <returns>A new <see cref="DataChannel{T}"/> with a newly configured backing <see cref="Channel"/>.</returns>
    public static DataChannel<T> CreateBoundedWithDropWrite<T>(int capacity,
                                                               Func<T, CancellationToken, Task> handler,
                                                               Action<Exception> errorHandler = null,
                                                               bool singleReader = false,
                                                               bool singleWriter = false)
    {
        // DropWrite discards the item being written when the channel is full, while the write
        // still reports success.
        return CreateBounded(handler,
                             errorHandler,
                             capacity,
                             singleReader,
                             singleWriter,
                             BoundedChannelFullMode.DropWrite);
    }

    /// <summary>
    /// Create a <see cref="DataChannel{T}"/> with an unbounded capacity.
    /// </summary>
    /// <param name="handler">The routine to query data with.</param>
    /// <param name="errorHandler">The routine to handle any exceptions deriving from <paramref name="handler"/></param>
    /// <param name="singleReader">
    /// The routine is set to read messages from the <see cref="Channel"/> on a single reader thread.
    /// </param>
    /// <param name="singleWriter">
    /// The routine sends messages to the <see cref="Channel"/> from a single writer thread.
    /// </param>
    /// <typeparam name="T">The <paramref name="handler"/> delegate parameter type.</typeparam>
    /// <returns>A new <see cref="DataChannel{T}"/> with a newly configured backing <see cref="Channel"/>.</returns>
    public static DataChannel<T> CreateUnbounded<T>(Func<T, CancellationToken, Task> handler,
                                                    Action<Exception> errorHandler = null,
                                                    bool singleReader = false,
                                                    bool singleWriter = false)
    {
        // Checked first so a null handler fails fast with the parameter name, before any channel
        // is allocated.
        if (handler == null)
            throw new ArgumentNullException(nameof(handler));

        // The unbounded channel uses the same options as the bounded path but has no capacity or
        // full mode. Writes never wait or drop items, so memory grows as long as the handler falls
        // behind.
        var options = new UnboundedChannelOptions
                      {
                          AllowSynchronousContinuations = false,
                          SingleReader = singleReader,
                          SingleWriter = singleWriter
                      };

        var channel = Channel.CreateUnbounded<T>(options);

        return new DataChannel<T>(handler, errorHandler, channel);
    }

    /// <summary>
    /// Create a <see cref="DataChannel{T}"/> with a bounded capacity.
    /// </summary>
    /// <param name="handler">The routine to query data with.</param>
    /// <param name="errorHandler">The routine to handle any exceptions deriving from <paramref name="handler"/></param>
    /// <param name="capacity">The maximum capacity of the <see cref="DataChannel{T}"/> to maintain.</param>
    /// <param name="singleReader">
    /// The routine is set to read messages from the <see cref="Channel"/> on a single reader thread.
    /// </param>
    /// <param name="singleWriter">
    /// The routine sends messages to the <see cref="Channel"/> from a single writer thread.
    /// </param>
    /// <param name="fullMode">
    /// An enumerate specifying how to deal with newly queued items when capacity is at its maximum
    /// </param>
    /// <typeparam name="T">The <paramref name="handler"/> delegate parameter type.</typeparam>
    /// <returns>A new <see cref="DataChannel{T}"/> with a newly configured backing <see cref="Channel"/>.</returns>
    private static DataChannel<T> CreateBounded<T>(Func<T, CancellationToken, Task> handler,
                                                   Action<Exception> errorHandler,
                                                   int capacity,
                                                   bool singleReader,
                                                   bool singleWriter,
                                                   BoundedChannelFullMode fullMode)
    {
        // Mirrors the unbounded check. All public bounded factories reach it, so they share one
        // null rule.
        if (handler == null)
            throw new ArgumentNullException(nameof(handler));

        // BoundedChannelOptions throws ArgumentOutOfRangeException when capacity is below 1. A bad
        // capacity therefore fails here, after the handler check, and no DataChannel is created.
        var options = new BoundedChannelOptions(capacity)
                      {
                          AllowSynchronousContinuations = false,
                          SingleReader = singleReader,
                          SingleWriter = singleWriter,
                          FullMode = fullMode
                      };

        var channel = Channel.CreateBounded<T>(options);

        return new DataChannel<T>(handler, errorHandler, channel);
    }

}

/// <summary>
/// Hands each item written into its <see cref="Channel{T}"/> to a handler, in order, on a read
/// loop. An exception from the handler goes to the error handler, if any, and the loop goes on.
/// Disposal completes the writer and lets the loop finish what was queued.
/// </summary>
public sealed class DataChannel<T> : IDisposable
{
    private readonly Channel<T>                       _channel;
    private readonly Func<T, CancellationToken, Task> _handler;
    private readonly Action<Exception>                _errorHandler;
    private readonly Task                             _reader;

    internal DataChannel(Func<T, CancellationToken, Task> handler, Action<Exception> errorHandler, Channel<T> channel)
    {
        _handler      = handler;
        _errorHandler = errorHandler;
        _channel      = channel;
        _reader       = Task.Run(ReadLoop);
    }

    /// <summary>
    /// False when a full Wait-mode channel has no room, or once the channel is disposed.
    /// </summary>
    public bool TryWrite(T item) => _channel.Writer.TryWrite(item);

    /// <summary>
    /// Waits for room when a Wait-mode channel is full.
    /// </summary>
    public ValueTask WriteAsync(T item, CancellationToken cancellationToken = default) =>
        _channel.Writer.WriteAsync(item, cancellationToken);

    private async Task ReadLoop()
    {
        await foreach (var item in _channel.Reader.ReadAllAsync().ConfigureAwait(false))
        {
            try
            {
                await _handler(item, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _errorHandler?.Invoke(e);
            }
        }
    }

    public void Dispose()
    {
        if (_channel.Writer.TryComplete())
            _reader.Wait();
    }
}
