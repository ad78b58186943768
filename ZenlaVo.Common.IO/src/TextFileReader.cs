/*
 * Reads a whole text file into one string, closing the reader afterwards.
 */
using System.IO;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.IO
{
	public class TextFileReader : ITextFileReader
	{
		public string Read(string filePath)
		{
			using (var file = File.OpenText(filePath))
			{
				return file.ReadToEnd();
			}
		}
	}
}
