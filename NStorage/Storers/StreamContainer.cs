/*
 * A Stream that forwards every operation to an inner stream, which is either supplied by the
 * caller or a temporary file the container creates itself. With no inner stream, the capability
 * flags are false, Read, Seek, Length and Position give 0, and Write, Flush and SetLength do
 * nothing. Close acts only on the self-created temporary file: it closes the file and tries to
 * delete it, and leaves caller-supplied streams open.
 */
using System;
using System.IO;

namespace NStorage.Storers
{
    /// <summary>
    /// Контейнер файлового потока данных.
    /// </summary>
    public class StreamContainer: Stream
    {
        /// <summary>
        /// True for a caller-supplied stream, which Close leaves open; false for the temporary file
        /// this container owns.
        /// </summary>
        bool external;
        Stream data;

        /// <summary>
        /// Leaves data null and ignores the argument, so the container starts unassigned and every
        /// member falls back to its no-op result.
        /// </summary>
        public StreamContainer (bool notInitialized)
        {
        }

        public StreamContainer (Stream s)
        {
            data = s;
            // A caller-supplied stream is marked external so that Close never closes it.
            external = true;
        }

        public StreamContainer ()
        {
            // Path.GetTempFileName creates an empty, uniquely named file. OpenOrCreate opens it,
            // and Close later deletes it.
            data = new FileStream (Path.GetTempFileName (), FileMode.OpenOrCreate);
            external = false;
        }


        /// <summary>
        /// Checked by every forwarding member before touching data; returns false only while no
        /// inner stream exists.
        /// </summary>
        protected virtual bool Assigned
        {
            get
            {
                return (data != null);
            }
        }

        public override bool CanRead
        {
            get
            {
                return Assigned && data.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return Assigned && data.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return Assigned && data.CanWrite;
            }
        }

        public override void Flush()
        {
            if (Assigned)
            {
                data.Flush ();
            }
        }

        public override long Length
        {
            get
            {
                if (Assigned)
                {
                    return data.Length;
                }

                return 0;
            }
        }

        public override long Position
        {
            get
            {
                if (Assigned)
                {
                    return data.Position;
                }

                return 0;
            }
            set
            {
                if (Assigned)
                {
                    data.Position = value;
                }
            }
        }

        /// <summary>
        /// Returning 0 when unassigned is what a Stream caller takes as end of stream.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (Assigned)
            {
                return data.Read (buffer, offset, count);
            }

            return 0;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (Assigned)
            {
                return data.Seek (offset, origin);
            }

            // Without an inner stream the position is reported as 0 no matter what offset was
            // asked for.
            return 0;
        }

        public override void SetLength(long value)
        {
            if (Assigned)
            {
                data.SetLength (value);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (Assigned)
            {
                data.Write (buffer, offset, count);
            }
        }

        public override void Close ()
        {
            // Закрываем своими функциями, если поток не внешний
            if (Assigned && !external)
            {
                data.Close();
                // The owned stream is the temporary FileStream from the parameterless constructor,
                // so its Name gives the path to delete.
                FileStream fs = data as FileStream;
                if (fs != null && File.Exists(fs.Name))
                {
                    // A failed delete is swallowed, so Close does not throw; the temporary file
                    // then stays on disk.
                    try
                    {
                        File.Delete (fs.Name);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
