/*
 * Holds a version vector as a SortedList from a long server id to a long version, kept in
 * ascending key order, plus a flag marking a layer as onlyVersion. Instances compare and merge
 * vectors (equal, minusorbadVersion, minequal, sumVersion), persist as a block of maxCapas
 * key/value long pairs through writev and read, and arrays of layers flatten into long[] streams
 * that deserial and deserialArray read back. The flag travels through those streams as a -2 pair,
 * but writev does not write it and read does not restore it.
 */
using System;
using System.Collections;
using System.IO;

namespace Bratetia.Data {
  public class arrayVersion {
    const short maxCapasAMano = 32;
    private bool onlyVersionFlag;

    private SortedList asoVersion = new SortedList ();
    public static short maxCapas = maxCapasAMano;
    /// <summary>
    /// Bytes written by writev: 32 pairs of two 8-byte longs, 512 in all.
    /// </summary>
    public static uint size = (uint) (maxCapasAMano * 8 * 2);

    public int versionServ (long idServer) {
      // Gives -2 for a flagged layer, -1 when the server has no entry, and otherwise the version
      // narrowed to int; Convert.ToInt32 throws OverflowException when it does not fit.
      if (onlyVersionFlag)
        return -2;
      object lvalor = asoVersion[idServer];
      if (lvalor == null)
        return -1;
      return Convert.ToInt32 (lvalor);
    }

    public bool minusorbadVersion (arrayVersion cmp) {
      // When either side is empty, the entries of cmp are cleared and the result is false.
      if (asoVersion == null || asoVersion.Count == 0 || cmp.asoVersion == null || cmp.asoVersion.Count == 0) {
        cmp.asoVersion.Clear ();
        return false;
      }
      foreach (DictionaryEntry siguiente in cmp.asoVersion) {
        // True as soon as a server in cmp is missing here or has a lower version here: this {5:3}
        // against cmp {5:4} gives true.
        if (asoVersion[siguiente.Key] == null || (long) asoVersion[siguiente.Key] < (long) siguiente.Value) return true;
      }
      return false;
    }

    public static arrayVersion[] createArray (int nc) {
      // A count of 0 still yields one fresh layer.
      int num1 = ((nc == 0) ? 1 : nc);
      arrayVersion[] lall3 = new arrayVersion[num1];
      for (short num2 = 0; num2 < num1; num2 = (short) (num2 + 1)) lall3[num2] = new arrayVersion ();
      return lall3;
    }

    public void read (BinaryReader br) {
      asoVersion.Clear ();
      long num2, num3;
      for (short num = 0; num < maxCapas; num = (short) (num + 1)) {
        num2 = br.ReadInt64 ();
        num3 = br.ReadInt64 ();
        // Pairs with a key of 0 or less are skipped, which drops the zero padding from writev; a
        // repeated positive key makes SortedList.Add throw.
        if (num2 > 0) {
          asoVersion.Add (num2, num3);
        }
      }
    }

    public void writev (BinaryWriter bw) {
      // Entries go out in ascending key order, padded with zero pairs up to maxCapas, so the block
      // is exactly size bytes while there are at most maxCapas entries; with more, no padding is
      // written and the block is longer.
      int remaining = maxCapas;
      long nul = 0;
      foreach (DictionaryEntry de in asoVersion) {
        remaining--;
        bw.Write ((long) de.Key);
        bw.Write ((long) de.Value);
      }
      for (short l = 0; l < remaining; l++) {
        bw.Write (nul);
        bw.Write (nul);
      }
    }

    /// <summary>
    /// The array has 2*Count+1 elements: the count followed by each key/value pair.
    /// </summary>
    public long[] serial () {
      // Example: {7:2, 9:5} gives [2, 7, 2, 9, 5].
      long[] rlong = new long[2 * asoVersion.Count + 1];
      short num = 1;
      rlong[0] = asoVersion.Count;
      foreach (DictionaryEntry siguiente in asoVersion) {
        rlong[num++] = (long) siguiente.Key;
        rlong[num++] = (long) siguiente.Value;
      }
      return rlong;
    }

    /// <summary>
    /// Vuelca en un array de enteros los valores de versión de las capas
    /// </summary>
    public static int[] getVersiones32 (arrayVersion[] asl) {
      short num = 0;
      int total = 0;
      foreach (arrayVersion sig in asl) total += sig.asoVersion.Count;
      // Values are laid out layer by layer in key order; the length is at least the layer count,
      // so three layers holding one value in all give [v, 0, 0].
      int[] int1 = new int[Math.Max (asl.Length, total)];
      foreach (arrayVersion sig in asl) {
        foreach (DictionaryEntry siguiente in sig.asoVersion) {
          int1[num++] = Convert.ToInt32 (siguiente.Value);
        }
      }
      return int1;
    }

    /// <summary>serie los datos incluyendo si es onlyVersion al principio</summary>
    /// <returns>-1,-1 booleano, -2, 0, version por version</returns>
    public static long[] serialarray (arrayVersion[] asl) {
      // _serialarray mixes boxed int and long items, so each is widened with Convert.ToInt64.
      ArrayList arrayList = _serialarray (asl);
      long[] rlong = new long[arrayList.Count];
      short num = 0;
      while (num < arrayList.Count) {
        rlong[num] = Convert.ToInt64 (arrayList[(int) num]);
        num = (short) (num + 1);
      }
      return rlong;
    }

    public static long[] arobserial (object[] aslo) {
      ArrayList arrayList = new ArrayList ();
      // A null input becomes the single value 0; otherwise the element count is followed by each
      // element's layer stream, which is the layout deserial reads.
      if (aslo == null) {
        arrayList.Add (0);
      } else {
        arrayList.Add (Convert.ToInt64 (aslo.Length));
        for (short num = 0; num < aslo.Length; num = (short) (num + 1)) {
          ArrayList arrayList1 = _serialarray ((arrayVersion[]) aslo[num]);
          for (short num2 = 0; num2 < arrayList1.Count; num2 = (short) (num2 + 1)) arrayList.Add (Convert.ToInt64 (arrayList1[(int) num2]));
        }
      }
      long[] rlong = new long[arrayList.Count];
      for (short num3 = 0; num3 < arrayList.Count; num3 = (short) (num3 + 1)) rlong[num3] = Convert.ToInt64 (arrayList[(int) num3]);
      return rlong;
    }

    /// <summary>
    /// Layout: count, then for each layer its value count followed by key/value pairs. A flagged
    /// layer is written as 2, -2, -2.
    /// </summary>
    private static ArrayList _serialarray (arrayVersion[] alp) {
      ArrayList arrayList = new ArrayList ();
      if (alp == null) {
        arrayList.Add ((long) 0);
        return arrayList;
      }
      arrayList.Add ((long) alp.Length);
      for (short num = 0; num < alp.Length; num = (short) (num + 1)) {
        arrayVersion av1 = alp[num];
        if (av1.onlyVersionFlag) {
          // Key and value of the marker pair are both -2, and deserial and deserialArray flag a
          // layer whose first key is -2.
          arrayList.Add (2);
          arrayList.Add (-2);
          arrayList.Add (-2);
        } else {
          // The count is of longs, not pairs: two entries give 4.
          arrayList.Add ((long) (2 * av1.asoVersion.Count));
          foreach (DictionaryEntry siguiente in av1.asoVersion) {
            if (alp[num].onlyVersionFlag) {
              arrayList.Add ((long) siguiente.Key);
              arrayList.Add ((long) (-2));
            } else {
              arrayList.Add ((long) siguiente.Key);
              arrayList.Add ((long) siguiente.Value);
            }
          }
        }
      }
      return arrayList;
    }

    public static object[] getCeldas32 (object[] celdas, arrayVersion[] aversion) {
      return celdas;
    }

    /// <summary>
    /// this function expands a serialized data array
    /// in an object[n] of all object subtype where n is el numero de clave
    /// en caso de no existir clave es null
    /// </summary>
    public static object[] deserial (long[] ml) {
      // A leading 0 stands for null, matching what arobserial writes for null input.
      if (ml[0] == 0) {
        return null;
      }
      // Trace of [1, 2, 2, 7, 3, 0]: one element holding two layers; the first has 2 longs, the
      // pair 7:3, and the second is empty.
      object[] reto = new object[ml[0]];
      //un objeto en cada clave
      int num2 = 1;
      for (short num = 0; num < reto.Length; num = (short) (num + 1)) {
        arrayVersion[] asl = new arrayVersion[(int) ml[num2++]];
        reto[num] = asl;
        for (short num3 = 0; num3 < asl.Length; num3 = (short) (num3 + 1)) {
          asl[num3] = new arrayVersion ();
          long num4 = ml[num2++];
          for (short num5 = 0; num5 < num4; num5 = (short) (num5 + 2)) {
            // A flagged layer keeps its -2:-2 pair in the list as well as setting the flag.
            if (num5 == 0 && ml[num2] == -2L) {
              asl[num3].onlyVersionFlag = true;
            }
            asl[num3].add (ml[num2++], ml[num2++]);
          }
        }
      }
      return reto;
    }

    public static arrayVersion[] deserialArray (long[] ml) {
      // Same layout as one element of deserial, without the leading element count: [2, 2, 7, 3, 0]
      // gives two layers, the first holding 7:3.
      if (ml[0] == 0) {
        return null;
      }
      arrayVersion[] asl = new arrayVersion[(int) ml[0]];
      int num2 = 1;
      for (short num = 0; num < asl.Length; num = (short) (num + 1)) {
        asl[num] = new arrayVersion ();
        long num3 = ml[num2++];
        for (short num4 = 0; num4 < num3; num4 = (short) (num4 + 2)) {
          if (num4 == 0 && ml[num2] == -2L)
            asl[num].onlyVersionFlag = true;
          asl[num].add (ml[num2++], ml[num2++]);
        }
      }
      return asl;
    }

    public bool equal (arrayVersion cmp) {
      // One-directional: true when each server in cmp has the same version here, with extra
      // servers here ignored, so {1:1, 2:2}.equal({1:1}) is true.
      foreach (DictionaryEntry siguiente in cmp.asoVersion) {
        if (asoVersion[siguiente.Key] == null)
          return false;
        if ((long) asoVersion[siguiente.Key] != (long) siguiente.Value) {
          return false;
        }
      }
      return true;
    }

    public bool minequal (int version) {
      // An empty vector counts as satisfied; otherwise true when any version is at most the given
      // one.
      if (asoVersion.Count == 0) return true;
      foreach (DictionaryEntry siguiente in asoVersion) {
        if ((long) siguiente.Value <= version) {
          return true;
        }
      }
      return false;
    }

    public bool onlyVersion () {
      return onlyVersionFlag;
    }

    public void setOnlyVersion () {
      onlyVersionFlag = true;
    }

    /// <summary>Añade la clave valor a this</summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void add (long key, long value) {
      // SortedList.Add throws on a key already present.
      asoVersion.Add (key, value);
    }

    /// <summary>t1.sumVersion(t2) suma el array objeto t2 al array this=t1</summary>
    /// <param name="cmp">objeto a sumar</param>
    public void sumVersion (arrayVersion cmp) {
      // Merges by keeping the higher version per server: {1:3} summed with {1:5, 2:1} becomes
      // {1:5, 2:1}.
      foreach (DictionaryEntry siguiente in cmp.asoVersion) {
        if (asoVersion[siguiente.Key] == null) {
          asoVersion.Add (siguiente.Key, siguiente.Value);
        } else
          if ((long) asoVersion[siguiente.Key] < (long) siguiente.Value) asoVersion[siguiente.Key] = (long) siguiente.Value;
      }
    }

    public bool withVersion () {
      return asoVersion.Count > 0;
    }

    public void copy (arrayVersion cmp) {
      onlyVersionFlag = cmp.onlyVersionFlag;
      // SortedList compares by reference and each instance has its own list, so this matches only
      // when copying from itself; returning keeps Clear from emptying the source.
      if (asoVersion.Equals (cmp.asoVersion))
        return;
      asoVersion.Clear ();
      foreach (DictionaryEntry siguiente in cmp.asoVersion) {
        asoVersion.Add (siguiente.Key, siguiente.Value);
      }
    }

    public void init () {
      // Clears the versions but leaves the onlyVersion flag unchanged.
      asoVersion.Clear ();
    }
  }
}
