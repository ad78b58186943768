/*
 * Wraps one data file for paged access: the constructor opens or creates the main FileStream, may
 * open a companion transaction file, and registers both with an IOdisk, whose handles nfile and
 * TransactionHandle later calls pass back. Typed reads and writes go through Disk.ReadW, with 0 as
 * first argument for reads and 1 for writes, staging values in per-instance scratch arrays or in
 * the MemoryStream that Reader and Writer both wrap. EndOffset tracks the end of used space and is
 * advanced by reserve and raw writes. Between beginTransaction and commit or rollback,
 * SaveToTransaction copies a page into the transaction file the first time it is seen, so rollback
 * can copy it back.
 */
using System;
using System.IO;
using System.Collections;
using Bratetia.Globalization;

namespace Bratetia.Data {
  public class StreamPag {
    public IOdisk Disk;
    public FileStream MainStream, fsTransac;
    public MemoryStream Buffer;
    public BinaryReader Reader;
    public BinaryWriter Writer;
    public short nfile; // indice a la posición abierta en IOdisk
    public Util utConver;
    /// <summary>
    /// TransactionHandle stays -1 when no transaction file is registered.
    /// </summary>
    internal short AccessMode, OpenMode, TransactionHandle = -1;
    /// <summary>
    /// Scratch buffers reused by the typed reads and writes; BlockCopy moves bytes between them in
    /// machine byte order, and each value is taken out before the call returns.
    /// </summary>
    internal byte[] ScratchBytes = new byte[0x200];
    private int[] intScratch = new int[0x10];
    private ulong[] ulongScratch = new ulong[0x10];
    private long[] longScratch = new long[0x10];

    /// <summary>Primera dirección libre del fichero</summary>
    internal ulong EndOffset, NextTransactionOffset, CommittedEnd;

    public StreamPag (string nombre, short modoOpen, short onlyRead1, IOdisk ioPag) {
      // Zero or negative onlyRead1 means read-write and a positive value opens read-only; the sign
      // of onlyRead1 still decides below whether a transaction file is made.
      short onlyRead = (onlyRead1 <= 0) ? (short) 0 : onlyRead1;
      string fullName = nombre;
      OpenMode = modoOpen;
      MainStream = null;
      short nTry = 0;
      while (MainStream == null) {
        try {
          // modoOpen -1 picks the mode from the disk, opening an existing file or else creating
          // one; 0 creates (truncating) and any other value opens.
          if (modoOpen == -1) {
            if (File.Exists (fullName)) {
              OpenMode = 1;
            } else {
              OpenMode = 0;
            }
          }
          MainStream = new FileStream (fullName, (OpenMode == 0) ? FileMode.Create : FileMode.Open, (onlyRead == 0) ? FileAccess.ReadWrite : FileAccess.Read);
        } catch (Exception ioex) {
          // Up to 11 attempts: each failure retries under a new name made of the base name, a
          // suffix from the string table and the attempt counter, starting at 0, and a failure
          // with nTry at 10 rethrows. With modoOpen -1 the existence check is redone for each new
          // name.
          if (nTry > 9)
            throw ioex;
          MainStream = null;
          fullName = nombre + Internal.StringTable.di (1648) + nTry;
        }
        nTry++;
      }
      if (onlyRead == 0) {
        if (onlyRead1 >= 0) { // si onlyRead1 es negativo no se produce fichero de trans, no hay posibilidad de rollback
          // The transaction file sits beside whichever name finally opened and is always created
          // empty.
          fsTransac = new FileStream (fullName + Internal.StringTable.di (1651), FileMode.Create, FileAccess.ReadWrite);
        }
      }
      AccessMode = onlyRead;
      // EndOffset becomes file length plus one, e.g. 101 for a 100-byte file; read-only streams
      // leave it at 0.
      if (onlyRead == 0)
        EndOffset = (ulong) (MainStream.Seek (0, SeekOrigin.End) + 1);

      // Reader and Writer wrap the same MemoryStream, so bytes staged by Writer can be sent via
      // GetBuffer and bytes read into it can be parsed by Reader once the position is reset.
      Buffer = new MemoryStream (16000); // para leer, siempre se abre
      Reader = new BinaryReader (Buffer);
      Writer = new BinaryWriter (Buffer);
      utConver = new Util ();

      // Without an IOdisk, Disk stays null and no handles are registered.
      if (ioPag != null) {
        Disk = ioPag;
        nfile = Disk.nFile (MainStream);
        if (fsTransac != null)
          TransactionHandle = Disk.nFile (fsTransac);
      }
    }

    public SortedList pagTransaction;

    public void beginTransaction () {
      // The list maps a main-file position to a WideBitmask holding that position in LowBits and
      // its copy's offset in the transaction file in HighBits; CommittedEnd snapshots EndOffset so
      // rollback can restore it.
      pagTransaction = new SortedList (64);
      NextTransactionOffset = 0;
      CommittedEnd = EndOffset;
    }

    public void commit () {
      if (pagTransaction != null) {
        // Commit flushes the transaction handle and drops the list; the saved copies are not read
        // back.
        int off = Disk.flush (TransactionHandle, 0, 0);
        pagTransaction = null;
      }
    }

    public void rollback () {
      if (pagTransaction != null) {
        // copiar de vuelta el contenido de todas las páginas
        foreach (DictionaryEntry dictionaryentry1 in pagTransaction) {
          Internals.WideBitmask value = (Internals.WideBitmask) (dictionaryentry1.Value);
          // Each main-file block at LowBits is overwritten with its saved copy taken from the
          // transaction file at HighBits.
          Internals.CacheBlock primera2 = Disk.GetBlock (nfile, value.LowBits, MainStream, 0), primera3 = Disk.GetBlock (TransactionHandle, value.HighBits, fsTransac, 1);
          primera2.CopyFrom (primera3);
        }
        Disk.flush (TransactionHandle, 0, 0);

        pagTransaction = null;
        // Space reserved during the transaction is given back by restoring the end offset captured
        // at beginTransaction.
        EndOffset = CommittedEnd;
      }
    }

    internal void SaveToTransaction (Internals.CacheBlock primera) {
      // Does nothing outside a transaction or when the position already has a saved copy, so each
      // page is saved once per transaction and keeps its earliest content.
      if (pagTransaction == null || pagTransaction.ContainsKey (primera.FilePosition))
        return;
      if (pagTransaction[primera.FilePosition] != null) // si ya está transferida a memoria cuando todavia no hemos escrito sobre ella, no la copiamos
        return;

      Internals.WideBitmask m1 = new Internals.WideBitmask ();
      m1.LowBits = primera.FilePosition;
      m1.HighBits = NextTransactionOffset;
      // Copies are packed one block apart: with a BlockSize of 4096 the first three saved pages
      // land at 0, 4096 and 8192.
      NextTransactionOffset += Disk.BlockSize;
      Internals.CacheBlock primera1 = Disk.GetBlock (TransactionHandle, m1.HighBits, fsTransac, 0);
      primera1.CopyFrom (primera);

      if (pagTransaction[m1.LowBits] != null)
        return;

      pagTransaction.Add (m1.LowBits, m1);
    }

    private int WriteRaw (ulong b, byte[] ids, int cc) {
      long pos = MainStream.Seek ((long) b, SeekOrigin.Begin);
      MainStream.Write (ids, 0, cc);
      // EndOffset grows only when the write passes it: with EndOffset 100, 8 bytes at 96 make it
      // 104.
      if (EndOffset < (ulong) ((long) b + cc))
        EndOffset = b + (ulong) cc;
      return 0;
    }

    internal void WriteIntAt (ulong b, int b0) {
      intScratch[0] = b0;
      System.Buffer.BlockCopy (intScratch, 0, ScratchBytes, 0, 4);
      // The int is sent both through Disk as a write and straight to MainStream at the same
      // position.
      short b1 = Disk.ReadW (1, nfile, b, ScratchBytes, 4, this);
      MainStream.Seek ((long) b, SeekOrigin.Begin);
      MainStream.Write (ScratchBytes, 0, 4);
    }

    public int close (short op) {
      // Flushes through Disk with op before closing; the transaction file is then deleted and a
      // failed delete is ignored.
      int i = Disk.flush (this, op, 1);
      if (MainStream != null) {
        MainStream.Close ();
      }
      if (fsTransac != null) {
        fsTransac.Close ();
        try {
          System.IO.File.Delete (fsTransac.Name);
        } catch {
        }
      }
      return 0;
    }

    public int readD (long pos, byte[] reg, int lon, MemoryStream ms) {
      // The cast keeps the bit pattern, so a negative position becomes a very large unsigned one.
      ulong pos1 = (ulong) pos;
      byte[] buffer;
      if (reg == null)
        buffer = null;
      else
        buffer = reg;
      return readD (pos1, buffer, lon, ms);
    }

    public ulong readUL (ulong pos) {
      // Reads 8 bytes through Disk into scratch and reinterprets them in machine byte order;
      // readD(ulong) and readL do the same for int and long.
      Disk.ReadW (0, nfile, pos, ScratchBytes, 8, this);
      System.Buffer.BlockCopy (ScratchBytes, 0, ulongScratch, 0, 8);
      return ulongScratch[0];
    }

    public int readD (ulong pos, byte[] reg, int lon, MemoryStream ms) {
      // Resetting ms to position 0 and length lon makes its buffer hold at least lon bytes and
      // lets Reader parse from the start, as boxCelda.LoadFrom relies on.
      if (ms != null) {
        ms.Position = 0;
        ms.SetLength (lon);
      }
      // reg takes precedence; the buffer of ms is used only when reg is null.
      return Disk.ReadW (0, nfile, pos, (reg != null) ? reg : ms.GetBuffer (), (uint) lon, this);
    }

    public int readD (ulong pos) {
      short b = Disk.ReadW (0, nfile, pos, ScratchBytes, 4, this);
      System.Buffer.BlockCopy (ScratchBytes, 0, intScratch, 0, 4);
      return intScratch[0];
    }

    public long readL (ulong pos) {
      short b = Disk.ReadW (0, nfile, pos, ScratchBytes, 8, this);
      System.Buffer.BlockCopy (ScratchBytes, 0, longScratch, 0, 8);
      return longScratch[0];
    }

    public int writeD (ulong pos, byte[] reg, int lon) {
      // A null reg sends the first lon bytes of the shared Buffer.
      return Disk.ReadW (1, nfile, pos, (reg != null) ? reg : Buffer.GetBuffer (), (uint) lon, this);
    }

    public int writeD (ulong pos, int aInt) {
      intScratch[0] = aInt;
      System.Buffer.BlockCopy (intScratch, 0, ScratchBytes, 0, 4);
      return Disk.ReadW (1, nfile, pos, ScratchBytes, 4, this);
    }

    public int writeD (ulong pos, ulong ul) {
      ulongScratch[0] = ul;
      System.Buffer.BlockCopy (ulongScratch, 0, ScratchBytes, 0, 8);
      return Disk.ReadW (1, nfile, pos, ScratchBytes, 8, this);
    }

    public int writeD (ulong pos, long ul) {
      longScratch[0] = ul;
      System.Buffer.BlockCopy (longScratch, 0, ScratchBytes, 0, 8);
      return Disk.ReadW (1, nfile, pos, ScratchBytes, 8, this);
    }

    public int writeD (ulong pos, uint aInt) {
      // The uint is reinterpreted as an int with the same four bytes.
      return writeD (pos, (int) aInt);
    }

    public int writeD (ulong pos, string regC) {
      // The BinaryWriter length-prefixed string goes in from offset 2, then the character count as
      // a 4-byte uint at offset 0, and Buffer.Length bytes are sent from the start.
      Buffer.Seek (2, SeekOrigin.Begin);
      Writer.Write (regC);
      Buffer.Seek (0, SeekOrigin.Begin);
      Writer.Write ((uint) regC.Length);
      return Disk.ReadW (1, nfile, pos, Buffer.GetBuffer (), (uint) Buffer.Length, this);
    }

    public int readold (ulong pos, byte[] reg, int lon) {
      // Reads straight from MainStream, bypassing Disk; the count of bytes read is discarded and 0
      // is always returned.
      MainStream.Seek ((long) pos, SeekOrigin.Begin);
      int i = MainStream.Read ((reg != null) ? reg : Buffer.GetBuffer (), 0, lon);
      return 0;
    }

    /// <summary>Reserva espacio al final del fichero</summary>
    public ulong reserve (uint nbytes, short putCache) {
      // Hands out space by moving EndOffset: with EndOffset 200 and nbytes 50 it returns 200 and
      // leaves 250, and putCache 1 also writes one scratch byte at 249 through Disk.
      ulong ret = EndOffset;
      EndOffset += nbytes;
      if (putCache == 1) {
        short b2 = Disk.ReadW (1, nfile, EndOffset - 1, ScratchBytes, 1, this);
      }
      return ret;
    }
  }
}
