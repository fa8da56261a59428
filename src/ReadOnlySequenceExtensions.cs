/*
 * Returns the sequence's first segment as a span, plus the position just past that segment within
 * the sequence.
 */
using System;
using System.Buffers;

internal static class ReadOnlySequenceExtensions
{
    internal static void GetFirstSpan<T>(this ReadOnlySequence<T> sequence, out ReadOnlySpan<T> first, out SequencePosition next)
    {
        first = sequence.First.Span;
        next = sequence.GetPosition(first.Length);
    }
}
