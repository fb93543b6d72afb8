/*
 * Reads comma-separated records one at a time from a text reader that it disposes. The first
 * record is read lazily on first use of FieldCount, GetFieldHeaders or ReadNextRecord. That record
 * fixes the field count and either becomes the headers or, without headers, is held back as the
 * first data record. ReadNextRecord fills the shared field list that the indexer reads, and
 * MissingFieldAction decides what happens to fields a short record lacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FENRELIX.IO.Csv
{
    public class CsvReader : IDisposable
    {
        private const char DELIMITER = ',';
        private const char QUOTE = '"';

        private TextReader m_reader;
        private bool m_hasHeaders;
        private bool m_initialized = false;
        private string[] m_headers;
        private List<string> m_fields = new List<string>();
        /// <summary>
        /// First record held back when there are no headers, so the read done during initialization
        /// is not lost.
        /// </summary>
        private List<string> m_pending = null;
        private StringBuilder m_field = new StringBuilder();
        private int m_fieldCount;
        /// <summary>
        /// Counts records returned by ReadNextRecord, starting at 1; it appears only in the
        /// missing-field error message.
        /// </summary>
        private long m_recordNumber = 0;

        public MissingFieldAction MissingFieldAction { get; set; }
        public bool SkipEmptyLines { get; set; }

        public CsvReader(TextReader reader, bool hasHeaders)
        {
            m_reader = reader;
            m_hasHeaders = hasHeaders;
            // By default, reading a field a short record lacks throws, and blank lines are
            // skipped.
            MissingFieldAction = MissingFieldAction.ParseError;
            SkipEmptyLines = true;
        }

        public int FieldCount
        {
            get
            {
                ensureInitialized();
                return m_fieldCount;
            }
        }

        public string[] GetFieldHeaders()
        {
            ensureInitialized();
            return m_headers;
        }

        public string this[int field]
        {
            get
            {
                // The indexer does not trigger initialization, so before the first record the
                // count is 0 and every index is out of range. Fields beyond the first record's
                // count stay unreachable even when a later record has them.
                if (field < 0 || field >= m_fieldCount)
                {
                    throw new ArgumentOutOfRangeException("field");
                }
                if (field < m_fields.Count)
                {
                    return m_fields[field];
                }
                if (MissingFieldAction == MissingFieldAction.ReplaceByNull)
                {
                    return null;
                }
                throw new InvalidDataException("CSV record " + m_recordNumber + " has no field " + field);
            }
        }

        public bool ReadNextRecord()
        {
            ensureInitialized();
            if (m_pending != null)
            {
                m_fields = m_pending;
                m_pending = null;
                m_recordNumber++;
                return true;
            }
            // At end of input readRecord has already cleared the field list, so the indexer no
            // longer returns the last record's values.
            if (!readRecord(m_fields))
            {
                return false;
            }
            m_recordNumber++;
            return true;
        }

        public void Dispose()
        {
            if (m_reader != null)
            {
                m_reader.Dispose();
                m_reader = null;
            }
        }

        /// <summary>
        /// Runs at most once. Empty input gives no headers and a field count of 0; without headers,
        /// columns are named by index as "0", "1" and so on.
        /// </summary>
        private void ensureInitialized()
        {
            if (m_initialized)
            {
                return;
            }
            m_initialized = true;

            List<string> first = new List<string>();
            if (!readRecord(first))
            {
                m_headers = new string[0];
                m_fieldCount = 0;
                return;
            }

            m_fieldCount = first.Count;
            if (m_hasHeaders)
            {
                m_headers = first.ToArray();
            }
            else
            {
                m_headers = new string[m_fieldCount];
                for (int i = 0; i < m_fieldCount; i++)
                {
                    m_headers[i] = i.ToString();
                }
                m_pending = first;
            }
        }

        /// <summary>
        /// Returns false only at end of input. With SkipEmptyLines off, a blank line becomes a
        /// record with one empty field. A trailing delimiter before end of input adds a final empty
        /// field, so "a," yields "a" and "".
        /// </summary>
        private bool readRecord(List<string> fields)
        {
            while (true)
            {
                fields.Clear();
                int c = m_reader.Peek();
                if (c < 0)
                {
                    return false;
                }
                if (SkipEmptyLines && (c == '\r' || c == '\n'))
                {
                    readLineEnd();
                    continue;
                }

                while (true)
                {
                    bool endOfRecord = readField();
                    fields.Add(m_field.ToString());
                    if (endOfRecord)
                    {
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one field into m_field and returns true when it ends the record (line end or end
        /// of input), or false when a delimiter follows. Inside quotes a doubled quote is one
        /// quote, so "b""c" gives b"c. Commas and line breaks inside quotes are kept, and an
        /// unclosed quote runs to end of input.
        /// </summary>
        private bool readField()
        {
            m_field.Length = 0;
            int c = m_reader.Peek();
            if (c == QUOTE)
            {
                m_reader.Read();
                while (true)
                {
                    c = m_reader.Read();
                    if (c < 0)
                    {
                        return true;
                    }
                    if (c == QUOTE)
                    {
                        if (m_reader.Peek() == QUOTE)
                        {
                            m_reader.Read();
                            m_field.Append(QUOTE);
                            continue;
                        }
                        break;
                    }
                    m_field.Append((char)c);
                }
            }

            // Also reached after a closing quote, so characters up to the delimiter are appended:
            // "ab"c gives abc.
            while (true)
            {
                c = m_reader.Peek();
                if (c < 0)
                {
                    return true;
                }
                if (c == DELIMITER)
                {
                    m_reader.Read();
                    return false;
                }
                if (c == '\r' || c == '\n')
                {
                    readLineEnd();
                    return true;
                }
                m_field.Append((char)m_reader.Read());
            }
        }

        /// <summary>
        /// Consumes one line ending, so \r\n counts as one break and a lone \r or \n as one.
        /// </summary>
        private void readLineEnd()
        {
            if (m_reader.Read() == '\r' && m_reader.Peek() == '\n')
            {
                m_reader.Read();
            }
        }
    }
}
