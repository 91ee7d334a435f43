/*
 * Loads single columns of CSV files embedded as assembly resources into sets of distinct lowercase
 * strings, keyed by CsvFileEnum, through one shared instance. Callers pass StartLoading a map from
 * file name to column ordinal and header flag, and the loading then runs on the thread pool.
 * Callers should then call WaitUntilLoaded or WaitUntilLoadedAsync before GetValues so that they
 * see complete data. The data and loadedFiles collections are shared state written under
 * lockObject. A column value that contains ':' is expanded as a list of zip or postal code ranges
 * before it is stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace IxreNix.DaldeLio.CodeSets
{
	public class CsvLoader
	{
		/// <summary>
		/// Lazy creates the single instance on first use of Instance; the private constructor
		/// leaves this as the only way to get one.
		/// </summary>
		private static readonly Lazy<CsvLoader> instance = new Lazy<CsvLoader>(() => new CsvLoader());

		public sealed class CsvLoadRequest
		{
			public CsvLoadRequest(int columnOrdinal, bool hasHeader = false)
			{
				this.ColumnOrdinal = columnOrdinal;
				this.HasHeader = hasHeader;
			}

			public int ColumnOrdinal { get; private set; }

			public bool HasHeader { get; private set; }
		}

		/// <summary>
		/// Null until the first StartLoading call. After that it completes when every load started
		/// so far completes, and it faults if any of them failed.
		/// </summary>
		private Task loadingTask;

		/// <summary>
		/// Holds one set per loaded file, written under lockObject. A load replaces the whole set
		/// stored for its key.
		/// </summary>
		public Dictionary<CsvFileEnum, HashSet<string>> data = new Dictionary<CsvFileEnum, HashSet<string>>();

		private CsvLoader() { }

		public static CsvLoader Instance
		{
			get
			{
				return instance.Value;
			}
		}

		/// <summary>
		/// Holds keys exactly as they were passed in, recorded only after the file's set is stored.
		/// Keys that don't parse as CsvFileEnum are never added.
		/// </summary>
		private HashSet<string> loadedFiles = new HashSet<string>();
		private readonly object lockObject = new object();

		public void StartLoading(Dictionary<string, CsvLoadRequest> filesToLoad)
		{
			// Each call loads the files not loaded yet; the loading task covers every call made so
			// far, so waiting on it waits for all of them.
			lock (lockObject)
			{
				var load = Task.Run(() => LoadDataAsync(filesToLoad));
				this.loadingTask = this.loadingTask == null ? load : Task.WhenAll(this.loadingTask, load);
			}
		}

		/// <summary>
		/// Eliminates casting the ordinal to CsvLoadRequest
		/// </summary>
		public void StartLoading(Dictionary<string, int> filesToLoad)
		{
			// With case-insensitive keys, two entries that differ only in case make ToDictionary
			// throw an ArgumentException before any loading starts. Every request built here has
			// no header row.
			var dict = filesToLoad.ToDictionary(
				kvp => kvp.Key,
				kvp => new CsvLoadRequest(kvp.Value),
				StringComparer.OrdinalIgnoreCase);

			StartLoading(dict);
		}

		public async Task WaitUntilLoadedAsync()
		{
			Task taskToAwait;

			lock (lockObject)
			{
				// This takes a snapshot under the lock, so loads started after this point are not
				// awaited. If no load has started it returns at once, and a failed load rethrows
				// its exception here.
				taskToAwait = this.loadingTask;
			}

			if (taskToAwait != null)
			{
				await taskToAwait;
			}
		}

		public void WaitUntilLoaded()
		{
			Task taskToWait;

			lock (lockObject)
			{
				taskToWait = loadingTask;
			}

			if (taskToWait != null)
			{
				// Blocks the calling thread; a failed load surfaces as an AggregateException.
				taskToWait.Wait();
			}
		}

		public HashSet<string> GetValues(CsvFileEnum file)
		{
			// Returns the stored set itself, so a caller's changes show up in later calls. A file
			// that is not loaded, or not loaded yet, gives a fresh empty set. Reads happen without
			// the lock, so call this after a wait method.
			return data.ContainsKey(file) ? data[file] : new HashSet<string>();
		}

		private async Task LoadDataAsync(Dictionary<string, CsvLoadRequest> filesToLoad)
		{
			// Starts every file at once. The lock is held only for the membership check and for
			// the store, not while the resource is read.
			var tasks = filesToLoad.Select(async kvp =>
			{
				bool alreadyLoaded;
				lock (this.lockObject)
				{
					alreadyLoaded = this.loadedFiles.Contains(kvp.Key);
				}
				if (alreadyLoaded)
					return;

				// The key must name a CsvFileEnum member; any other key is skipped without an
				// error.
				if (Enum.TryParse(kvp.Key, out CsvFileEnum enumValue))
				{
					// A missing resource throws here, which faults the WhenAll task and, through
					// it, the loading task.
					var hashset = await LoadCsvAsync(kvp.Key, kvp.Value.ColumnOrdinal, kvp.Value.HasHeader);

					// Lock shared mutable data for writing
					lock (this.lockObject)
					{
						data[enumValue] = hashset;
						loadedFiles.Add(kvp.Key);
					}
				}
			});

			await Task.WhenAll(tasks);
		}

		/// <summary>
		/// Sequential counterpart of LoadDataAsync that follows the same skip and store rules.
		/// </summary>
		private void LoadData(Dictionary<string, CsvLoadRequest> filesToLoad)
		{
			foreach (var file in filesToLoad)
			{
				bool alreadyLoaded;
				lock (lockObject)
				{
					alreadyLoaded = this.loadedFiles.Contains(file.Key);
				}
				if (alreadyLoaded) continue;

				if (Enum.TryParse(file.Key, out CsvFileEnum enumValue))
				{
					var hashset = LoadCsv(file.Key, file.Value.ColumnOrdinal, file.Value.HasHeader);

					// Lock shared mutable data for writing
					lock (lockObject)
					{
						data[enumValue] = hashset;
						loadedFiles.Add(file.Key);
					}
				}
			}
		}

		private async Task<HashSet<string>> LoadCsvAsync(string fileName, int columnOrdinal, bool hasHeader)
		{
			var result = new HashSet<string>();

			// Takes the first resource whose full name contains fileName as a case-sensitive
			// ordinal substring. For example, "Zip" matches "App.Data.ZipCodes.csv", and it would
			// match any earlier name that contains it.
			string resourceName = Assembly.GetExecutingAssembly()
											.GetManifestResourceNames()
											.FirstOrDefault(name => name.Contains(fileName));

			if (string.IsNullOrEmpty(resourceName))
				throw new FileNotFoundException($"Embedded resource '{fileName}' not found.");

			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
			using (StreamReader reader = new StreamReader(stream))
			{
				if (hasHeader)
				{
					// Skip the header
					await reader.ReadLineAsync();
				}

				while (!reader.EndOfStream)
				{
					var line = await reader.ReadLineAsync();
					// Lowercasing the whole line makes every stored value lowercase, including
					// letters in postal codes. A line with fewer than columnOrdinal+1 fields is
					// skipped.
					var values = ParseCsvLine(line.ToLower());

					if (columnOrdinal < values.Length)
					{
						string value = values[columnOrdinal];

						// Other values are stored as they are, so an empty line adds "" when the
						// ordinal is 0.
						if (value.Contains(":"))
						{
							foreach (var code in ParseZipCodes(value))
							{
								result.Add(code);
							}
						}
						else
						{
							result.Add(value);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Blocking twin of LoadCsvAsync with the same matching, lowercasing and expansion rules.
		/// </summary>
		private HashSet<string> LoadCsv(string fileName, int columnOrdinal, bool hasHeader)
		{
			var result = new HashSet<string>();

			string resourceName = Assembly.GetExecutingAssembly()
											.GetManifestResourceNames()
											.FirstOrDefault(name => name.Contains(fileName));

			if (string.IsNullOrEmpty(resourceName))
			{
				throw new FileNotFoundException($"Embedded resource '{fileName}' not found.");
			}

			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
			using (StreamReader reader = new StreamReader(stream))
			{
				if (hasHeader)
				{
					// Skip the header
					reader.ReadLine();
				}

				while (!reader.EndOfStream)
				{
					var line = reader.ReadLine();
					var values = ParseCsvLine(line.ToLower());

					if (columnOrdinal < values.Length)
					{
						string value = values[columnOrdinal];

						if (value.Contains(":"))
						{
							foreach (var code in ParseZipCodes(value))
							{
								result.Add(code);
							}
						}
						else
						{
							result.Add(value);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Splits on commas outside double quotes and drops the quote characters. A quote preceded
		/// by a backslash is kept, and so is the backslash. Only the last field is trimmed, so "a,
		/// b, c" gives "a", " b", "c". An empty line gives one empty field.
		/// </summary>
		private string[] ParseCsvLine(string line)
		{
			List<string> values = new List<string>();
			StringBuilder sb = new StringBuilder();
			bool inQuotes = false;

			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];

				switch (c)
				{
					case '"':
						if (i > 0 && line[i - 1] == '\\')
							break;
						inQuotes = !inQuotes;
						continue;
					case ',':
						if (inQuotes)
							break;
						values.Add(sb.ToString());
						sb.Clear();
						continue;
				}

				sb.Append(c);
			}

			values.Add(sb.ToString().Trim());

			return values.ToArray();
		}

		private IEnumerable<string> ParseZipCodes(string value)
		{
			List<string> zipCodes = new List<string>();

			// For example, "10:12-20" splits into "10:12" and "20", which yield "00010", "00011",
			// "00012", "00020". Numbers are padded to five digits.
			var ranges = value.Split('-');
			foreach (var range in ranges)
			{
				var parts = range.Split(':');
				// Only the first bound is checked for letters. A lettered single value is kept
				// unchanged.
				if (ContainsLetter(parts[0]))
				{
					// Handle Canadian postal codes
					if (parts.Length == 2)
					{
						string start = parts[0];
						string end = parts[1];
						foreach (var postalCode in ExpandCanadianPostalCodes(start, end))
						{
							zipCodes.Add(postalCode);
						}
					}
					else if (parts.Length == 1)
					{
						zipCodes.Add(parts[0]);
					}
				}
				else
				{
					// A segment with more than two parts, a non-numeric bound, or a start greater
					// than its end adds nothing.
					if (parts.Length == 2 && int.TryParse(parts[0], out int start) && int.TryParse(parts[1], out int end))
					{
						for (int i = start; i <= end; i++)
						{
							zipCodes.Add(i.ToString("D5"));
						}
					}
					else if (parts.Length == 1 && int.TryParse(parts[0], out int singleZip))
					{
						zipCodes.Add(singleZip.ToString("D5"));
					}
				}
			}

			return zipCodes;
		}

		private bool ContainsLetter(string value)
		{
			foreach (char c in value)
			{
				if (Char.IsLetter(c))
					return true;
			}
			return false;
		}

		private IEnumerable<string> ExpandCanadianPostalCodes(string start, string end)
		{
			List<string> postalCodes = new List<string>();

			// Only the first character of each bound (the letter) and its second character (the
			// digit) are used, so "a1:b2" gives a01, a02, b01, b02. A bound shorter than two
			// characters, or one whose second character is not a digit, throws.
			char startLetter = start[0];
			char endLetter = end[0];
			int startNumber = int.Parse(start.Substring(1, 1));
			int endNumber = int.Parse(end.Substring(1, 1));

			// Iterate over the range of Canadian postal codes
			for (char letter = startLetter; letter <= endLetter; letter++)
			{
				for (int number = startNumber; number <= endNumber; number++)
				{
					postalCodes.Add($"{letter}0{number}");
				}
			}

			return postalCodes;
		}
	}
}
