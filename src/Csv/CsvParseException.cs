/*
 * Exception that carries the CsvParseError entries collected while parsing CSV input, with no
 * message of its own.
 */
using SELVEREN.Common.Logging;
using System;
using System.Collections.Immutable;
using System.IO.Enumeration;

namespace SELVEREN.Common.Csv
{
    public class CsvParseException : Exception
    {
        public CsvParseException(CsvParseError[] errors)
        {
            Errors = errors;
        }

        public CsvParseError[] Errors { get; }
    }
}
