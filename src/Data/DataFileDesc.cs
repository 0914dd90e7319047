/*
 * Describes one data file: name, size, checksums, last check time and validity.
 */
using System.Security.Cryptography;
using System;

namespace Data
{
	internal class DataFileDesc
	{
		public string Name;

		public int Size;

		public long Crc;

		public string Md5;

		public DateTime CheckTime;

		public bool Valid;
	}
}
