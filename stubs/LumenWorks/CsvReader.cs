// Stands in for LumenWorks.Framework.IO.Csv.CsvReader; the parsing is done by the CsvHelper package.
using System;
using System.Globalization;
using System.IO;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>A forward-only CSV reader: the header row (when asked for) is read at construction,
    /// then ReadNextRecord moves record by record and the indexer reads a field of the current record.
    /// Unquoted fields are trimmed, blank lines and lines starting with '#' are skipped.</summary>
    public class CsvReader : IDisposable
    {
        private readonly CsvHelper.CsvReader _reader;
        private readonly bool _hasHeaders;
        private string[] _headers;
        private bool _pending;
        private bool _ended;
        private bool _current;

        public CsvReader(TextReader reader, bool hasHeaders)
        {
            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = hasHeaders,
                TrimOptions = TrimOptions.Trim,
                AllowComments = true,
                Comment = '#',
                IgnoreBlankLines = true,
                DetectColumnCountChanges = false,
            };
            _reader = new CsvHelper.CsvReader(reader, configuration);
            _hasHeaders = hasHeaders;
            if (hasHeaders)
            {
                if (_reader.Read())
                {
                    _reader.ReadHeader();
                    _headers = _reader.HeaderRecord;
                }
                else
                {
                    _headers = new string[0];
                    _ended = true;
                }
            }
        }

        /// <summary>Fields in a record: the header's count, or without headers the first record's.</summary>
        public int FieldCount
        {
            get
            {
                if (_headers == null)
                {
                    // No headers: look at the first record, which ReadNextRecord then hands out.
                    if (!_current && !_ended)
                    {
                        _pending = _reader.Read();
                        _ended = !_pending;
                    }
                    _headers = new string[_pending || _current ? _reader.Parser.Count : 0];
                    for (int i = 0; i < _headers.Length; i++)
                        _headers[i] = "Column" + i;
                }
                return _headers.Length;
            }
        }

        public string[] GetFieldHeaders()
        {
            if (!_hasHeaders)
                return new string[0];
            return (string[])_headers.Clone();
        }

        /// <summary>Moves to the next record; false at the end of the data.</summary>
        public bool ReadNextRecord()
        {
            if (_pending)
            {
                _pending = false;
                _current = true;
                return true;
            }
            _current = !_ended && _reader.Read();
            _ended = !_current;
            return _current;
        }

        /// <summary>Field of the current record.</summary>
        public string this[int field]
        {
            get { return _reader.GetField(field); }
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
