/*
 * Stores bytes in a fixed array used as a ring, with a read index and a write index that each wrap
 * to zero at the array end. Write copies data in at most two pieces, the second starting at index
 * zero after the wrap, and throws when the data exceeds Free; Read copies data out the same way.
 * Load and Free report stored and free bytes, and their Flat forms report only the run reachable
 * without wrapping.
 */
namespace Atsc3Xpert
{
	public class CircBuf
	{
		private byte[]	_buf;
		private int		_rdIdx, _wrIdx;

		///////////////////////////////////////////////////
		///	Constructors																///
		///////////////////////////////////////////////////

		public CircBuf(int size)
		{
			_buf = new byte[size];
			Clear();
		}

		///////////////////////////////////////////////////
		///	Private methods															///
		///////////////////////////////////////////////////

		private int BufSize()
		{
			return _buf.Length;
		}

		///////////////////////////////////////////////////
		///	Public methods															///
		///////////////////////////////////////////////////

		public int Capacity()
		{
			// Four bytes stay unused, so a write never brings the write index back onto the read
			// index, and equal indices always mean empty.
			return _buf.Length - 4;
		}

		public void Clear()
		{
			_rdIdx = _wrIdx = 0;
		}

		public int Free()
		{
			return Capacity() - Load();
		}

		private void IncrRdIdx(int Inc)
		{
			if ((_rdIdx += Inc) >= BufSize())
				_rdIdx -= BufSize();
		}

		private void IncrWrIdx(int Inc)
		{
			if ((_wrIdx += Inc) >= BufSize())
				_wrIdx -= BufSize();
		}

		private int RdIdx()
		{
			return _rdIdx;
		}

		private int WrIdx()
		{
			return _wrIdx;
		}

		public int FreeFlat()
		{
			int	e = _rdIdx, p = _wrIdx;
			// Example with size 16, read 10 and write 4: 10 bytes are stored, so ap is 12 minus
			// 10, which is 2; am is the 6 bytes up to the read index; the result is 2.
			int ap = Capacity() - (p >= e ? p - e : BufSize() - (e - p));
			int am = (e > p ? e : BufSize()) - p;
			return System.Math.Min(ap, am);
		}

		public int Load()
		{
			int	e = _rdIdx,	p = _wrIdx;
			if (p < e)
				return BufSize() - (e - p);
			return p - e;
		}

		public int LoadFlat()
		{
			int	e = _rdIdx,	p = _wrIdx;
			return (p >= e ? p : BufSize()) - e;
		}

		public void Read(byte[] dest, int idx, int len)
		{
			int e = System.Math.Min(len, BufSize() - _rdIdx);
			System.Array.Copy(_buf, _rdIdx, dest, idx, e);
			IncrRdIdx(e);
			idx += e;
			len -= e;
			if (len == 0)
				return;
			System.Array.Copy(_buf, _rdIdx, dest, idx, len);
			IncrRdIdx(len);
		}

		public void Write(byte[] src, int idx, int len)
		{
			if (len > Free())
				throw new System.Exception("Data does not fit");
			int p = System.Math.Min(len, BufSize() - _wrIdx);
			System.Array.Copy(src, idx, _buf, _wrIdx, p);
			IncrWrIdx(p);
			idx += p;
			len -= p;
			if (len == 0)
				return;
			System.Array.Copy(src, idx, _buf, _wrIdx, len);
			IncrWrIdx(len);
		}
	}
}
