/*
 * Answers position questions about a download split into sections keyed by id, where each
 * DownloadSection has a Start offset, a BytesDownloaded count and an Active flag.
 * GetPreviousSection and GetNextSection find a neighbour by Start by scanning every entry, so
 * dictionary order does not matter. IsSectionCompleated compares a section with the one after it.
 * GetNextSectionStart and GetBytesDownloadedActual walk backwards with GetPreviousSection, from
 * the section nearest contentLength down towards offset 0.
 */
using System;
using System.Collections.Generic;
using CYDANO.Shared.Data.Downloader;

namespace CYDANO.Business.Components.Downloader.Helpers
{
	public static class DownloaderDictionaryHelper
	{
		/// <summary>
		/// Returns false until bytesDownloaded covers the section's span, which ends at the next
		/// section's Start or, for the last section, at contentLength. Once the span is covered,
		/// the result is true if the next section has any bytes and null if it has none. Example:
		/// Start 0 with the next section at 500: 499 bytes gives false, and 500 gives null, or true
		/// once the next section has downloaded something.
		/// </summary>
		public static bool? IsSectionCompleated(int sectionId, long bytesDownloaded, Dictionary<int, DownloadSection> sectionsDictionary, long? contentLength)
		{
			if (sectionsDictionary == null)
			{
				throw new ArgumentNullException("sectionsDictionary");
			}

			if (!contentLength.HasValue)
			{
				throw new NullReferenceException("contentLength can't be null");
			}

			var currentSection = sectionsDictionary[sectionId];

			if (currentSection == null)
			{
				throw new NullReferenceException(string.Format("Section #{0} is not exists", sectionId));
			}

			var nextSection = GetNextSection(currentSection.Start, sectionsDictionary, contentLength);

			if (nextSection == null)
			{
				// if current section is the last section
				return bytesDownloaded >= (contentLength.Value - currentSection.Start);
			}

			var gotCurrentBytes = (bytesDownloaded >= (nextSection.Start - currentSection.Start));

			if (!gotCurrentBytes)
			{
				return false;
			}

			if (nextSection.BytesDownloaded > 0)
			{
				// it means that another section is already working in a part of a file
				// that's why just say that our section has been successfully compleated
				return true;
			}
			return null;
		}

		/// <summary>
		/// Picks the section with the largest Start strictly below seekStart; a null seekStart
		/// means contentLength, which gives the last section. With starts 0, 400 and 800 and
		/// contentLength 1000: null gives 800, 800 gives 400, and 0 gives null, which is what ends
		/// the backward walks below.
		/// </summary>
		public static DownloadSection GetPreviousSection(long? seekStart, Dictionary<int, DownloadSection> sectionsDictionary, long? contentLength)
		{
			if (sectionsDictionary == null)
			{
				throw new ArgumentNullException("sectionsDictionary");
			}

			var sectionsCount = sectionsDictionary.Keys.Count;

			if (sectionsCount == 0)
			{
				throw new InvalidOperationException("There are no sections");
			}

			if (seekStart.HasValue && seekStart.Value == 0)
			{
				return null;
			}

			if (!contentLength.HasValue)
			{
				throw new NullReferenceException("contentLength can't be null");
			}

			var seek = seekStart.HasValue ? seekStart.Value : contentLength.Value;

			// A lone section is looked up under key 1, so it must use that id.
			if (sectionsCount == 1)
			{
				if (seek <= 0)
				{
					return null;
				}
				return sectionsDictionary[1];
			}

			long previousSectionStartValue = -1;
			int? resultSectionId = null;

			foreach (var sectionId in sectionsDictionary.Keys)
			{
				var currentSection = sectionsDictionary[sectionId];

				if ((currentSection.Start < seek) && (currentSection.Start > previousSectionStartValue))
				{
					previousSectionStartValue = currentSection.Start;
					resultSectionId = currentSection.Id;
				}
			}

			if (!resultSectionId.HasValue)
			{
				return null;
			}

			return sectionsDictionary[resultSectionId.Value];
		}

		/// <summary>
		/// Picks the section with the smallest Start strictly above seekStart; a null seekStart
		/// becomes -1 so that a section at offset 0 qualifies, and a seekStart at or past
		/// contentLength gives null.
		/// </summary>
		public static DownloadSection GetNextSection(long? seekStart, Dictionary<int, DownloadSection> sectionsDictionary, long? contentLength)
		{
			if (sectionsDictionary == null)
			{
				throw new ArgumentNullException("sectionsDictionary");
			}

			var sectionsCount = sectionsDictionary.Keys.Count;

			if (sectionsCount == 0)
			{
				throw new InvalidOperationException("There are no sections");
			}

			if (!contentLength.HasValue)
			{
				throw new NullReferenceException("contentLength can't be null");
			}

			if (seekStart.HasValue && seekStart.Value >= contentLength.Value)
			{
				return null;
			}

			var seek = seekStart.HasValue ? seekStart.Value : -1;

			// A lone section is returned only for a null seekStart, again under key 1.
			if (sectionsCount == 1)
			{
				if (seek >= 0)
				{
					return null;
				}
				return sectionsDictionary[1];
			}

			long nextSectionStartValue = contentLength.Value + 1;
			int? resultSectionId = null;

			foreach (var sectionId in sectionsDictionary.Keys)
			{
				var currentSection = sectionsDictionary[sectionId];

				if ((currentSection.Start > seek) && (currentSection.Start < nextSectionStartValue))
				{
					nextSectionStartValue = currentSection.Start;
					resultSectionId = currentSection.Id;
				}
			}

			if (!resultSectionId.HasValue)
			{
				return null;
			}

			return sectionsDictionary[resultSectionId.Value];
		}

		/// <summary>
		/// Walks back from the end of the file, measuring for each section the bytes still missing
		/// between its resume point, Start + BytesDownloaded, and the next section's Start or
		/// contentLength. The largest gap wins, and the strict comparison keeps the one nearer the
		/// end on ties. Example: contentLength 1000, an active section at 0 with 100 bytes and one
		/// at 600 with 400 bytes: the gaps are 500 and 0, giving 350 with targetBytesToDownload
		/// 250.
		/// </summary>
		public static long? GetNextSectionStart(this Dictionary<int, DownloadSection> sectionsDictionary, long? contentLength, out long? targetBytesToDownload)
		{
			if (sectionsDictionary == null)
			{
				throw new ArgumentNullException("sectionsDictionary");
			}

			if (!contentLength.HasValue)
			{
				throw new InvalidOperationException("contentLength can't be null");
			}

			var sectionsCount = sectionsDictionary.Keys.Count;

			if (sectionsCount == 0)
			{
				throw new InvalidOperationException("There are no sections");
			}

			var bytesBetweenSections = (long)0;
			long? nextSectionStart = null;
			targetBytesToDownload = null;

			DownloadSection maxBytesBetweenSectionsSection = null;

			var currentSectionStart = contentLength.Value;
			DownloadSection prevSection = null;

			while (true)
			{
				prevSection = GetPreviousSection(prevSection != null ? (long?)prevSection.Start : null, sectionsDictionary, contentLength);

				if (prevSection == null )
				{
					break;
				}

				var bytesToEndOfCurrentSection = currentSectionStart - prevSection.Start;
				var bytesBetweenCurrentSections = bytesToEndOfCurrentSection - prevSection.BytesDownloaded;

				if (bytesBetweenCurrentSections > bytesBetweenSections)
				{
					bytesBetweenSections = bytesBetweenCurrentSections;
					maxBytesBetweenSectionsSection = prevSection;
				}

				currentSectionStart = prevSection.Start;
			}

			// Both results stay null when no gap exceeds zero.
			if (maxBytesBetweenSectionsSection != null)
			{
				// An idle section's gap is handed over whole from its resume point; an active
				// section keeps the first half, and targetBytesToDownload is half the gap rounded
				// down.
				if (!maxBytesBetweenSectionsSection.Active)
				{
					targetBytesToDownload = bytesBetweenSections;
					nextSectionStart = maxBytesBetweenSectionsSection.Start + maxBytesBetweenSectionsSection.BytesDownloaded;
				}
				else
				{
					targetBytesToDownload = (bytesBetweenSections / 2);
					nextSectionStart = (maxBytesBetweenSectionsSection.Start + maxBytesBetweenSectionsSection.BytesDownloaded + targetBytesToDownload);
				}
			}

			return nextSectionStart;
		}

		/// <summary>
		/// Sums BytesDownloaded, but caps each section at the distance to the following section's
		/// Start, held in sectionBytesAlreadyAccountedFor (-1 for the last section), so overlapping
		/// bytes count once. Example: a section at 600 with 200 bytes and one at 0 with 700 bytes
		/// give 200 + 600 = 800, where GetBytesDownloadedTotal gives 900.
		/// </summary>
		public static long GetBytesDownloadedActual(this Dictionary<int, DownloadSection> sectionsDictionary, long? contentLength)
		{
			if (sectionsDictionary == null)
			{
				throw new ArgumentNullException("sectionsDictionary");
			}

			var sectionsCount = sectionsDictionary.Keys.Count;

			if (sectionsCount == 0)
			{
				throw new InvalidOperationException("There are no sections");
			}

			if (sectionsCount == 1)
			{
				foreach (var k in sectionsDictionary.Keys)
				{
					return sectionsDictionary[k].BytesDownloaded;
				}
			}

			var bytesDownloaded = (long)0;

			long sectionBytesAlreadyAccountedFor = -1;

			DownloadSection prevSection = null;

			while (true)
			{
				prevSection = GetPreviousSection(prevSection != null ? (long?)prevSection.Start : null, sectionsDictionary, contentLength);

				if (prevSection == null)
				{
					break;
				}

				var sectionBytesActuallyDownloaded = sectionBytesAlreadyAccountedFor >= 0 && sectionBytesAlreadyAccountedFor - prevSection.Start < prevSection.BytesDownloaded ? sectionBytesAlreadyAccountedFor - prevSection.Start : prevSection.BytesDownloaded;

				bytesDownloaded += sectionBytesActuallyDownloaded;

				sectionBytesAlreadyAccountedFor = prevSection.Start;
			}

			return bytesDownloaded;
		}

		/// <summary>
		/// Plain sum, so bytes where sections overlap count twice.
		/// </summary>
		public static long GetBytesDownloadedTotal(this Dictionary<int, DownloadSection> sectionsDictionary)
		{
			if (sectionsDictionary == null)
			{
				throw new ArgumentNullException("sectionsDictionary");
			}

			var sectionsCount = sectionsDictionary.Keys.Count;

			if (sectionsCount == 0)
			{
				throw new InvalidOperationException("There are no sections");
			}

			var bytesDownloaded = (long)0;

			foreach (var k in sectionsDictionary.Keys)
			{
				bytesDownloaded += sectionsDictionary[k].BytesDownloaded;
			}

			return bytesDownloaded;
		}

		/// <summary>
		/// Starts at 0, so ids below 1 never raise the result.
		/// </summary>
		public static int GetMaxSectionId(this Dictionary<int, DownloadSection> sectionsDictionary)
		{
			if (sectionsDictionary == null)
			{
				throw new ArgumentNullException("sectionsDictionary");
			}

			var sectionsCount = sectionsDictionary.Keys.Count;

			if (sectionsCount == 0)
			{
				throw new InvalidOperationException("There are no sections");
			}

			var result = 0;

			foreach (var k in sectionsDictionary.Keys)
			{
				if (sectionsDictionary[k].Id > result)
				{
					result = sectionsDictionary[k].Id;
				}
			}

			return result;
		}
	}
}
