/*
 * Tracks open files in two maps: file name to its DataFileInfo, and layer id to the names of the
 * files that hold a table for that layer. AddFile fills both maps from the file's table names, and
 * RemoveFile takes the name out of both. Every lookup uses the exact name string, so case matters.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;


namespace Bratetia.Data
{
	public partial class GenericDataProvider
	{
		public class LayerManager
		{
			Hashtable layer_filename = null;
			Hashtable filename_DataFileInfo = null;

			public LayerManager()
			{
				layer_filename = new Hashtable();
				filename_DataFileInfo = new Hashtable();
			}

			public bool ContainsFile(string filename)
			{
				if(filename_DataFileInfo[filename] != null)
					return true;
				return false;
			}

			/// <summary>
			/// A file name is listed once per layer, however often it is added.
			/// </summary>
			private void AddLayerToFile(long layerId, string filename)
			{				
				StringCollection files = (StringCollection)layer_filename[layerId];
				if (files==null)
				{
					files = new StringCollection();
					layer_filename.Add(layerId, files);
				}
				if (!files.Contains(filename))
				{
					int addIndex = files.Add(filename);
				}
			}

			private void AddLayerToFile(long layerId, string[] filenames)
			{				
				StringCollection files = (StringCollection)layer_filename[layerId];
				if (files==null)
				{
					files = new StringCollection();
					layer_filename.Add(layerId, files);
				}

				foreach (string filename in filenames)
					if (!files.Contains(filename))
						{
							int addIndex = files.Add(filename);
						}
			}

			/// <summary>
			/// file.DatosFichero must be set, and each of its table names must parse as a long or
			/// Convert.ToInt64 throws. A file added under a name already present replaces the
			/// earlier object.
			/// </summary>
			public void AddFile(string filename, GenericDataProvider.DataFileInfo file, System.Collections.Hashtable aditionalProperties)
			{
				if (aditionalProperties==null)
					aditionalProperties = new Hashtable();
					
				//Clear
				if (filename_DataFileInfo[filename]!=null)
					filename_DataFileInfo.Remove(filename);

				filename_DataFileInfo.Add(filename, file);


				foreach (DataTable dt in file.DatosFichero.Tables)
					this.AddLayerToFile(Convert.ToInt64(dt.TableName), filename);	
			}

			/// <summary>
			/// Layer lists left empty stay in the map; GetFilenamesFromIdLayer treats an empty list
			/// like a missing one and returns null.
			/// </summary>
			public void RemoveFile(string filename)
			{
				if (filename_DataFileInfo[filename]!=null)
					filename_DataFileInfo.Remove(filename);
				foreach (long layerId in layer_filename.Keys)
					{
						StringCollection files = (StringCollection)layer_filename[layerId];
						if(files.Contains(filename))
							files.Remove(filename);
					}
			}

			public GenericDataProvider.DataFileInfo GetDataFileInfo(string filename)
			{
				return (GenericDataProvider.DataFileInfo)filename_DataFileInfo[filename];
			}

			public string[] GetFilenames()
			{
				if (filename_DataFileInfo.Count==0)
					return new string[0];
				string[] ret = new string[filename_DataFileInfo.Count];
				int k=0;
				foreach (string name in filename_DataFileInfo.Keys)
						ret[k++] = name;
				return ret;
			}

			

			/// <summary>
			/// Every open file's OptionalFileInfo must hold a TableSchemasItem, or the cast or the
			/// IdLayer read throws. Each name maps to that item's single layer id.
			/// </summary>
			public System.Collections.Hashtable GetFilenamesWithLayer()
			{
				if (filename_DataFileInfo.Count == 0)
					return new Hashtable();

				Hashtable ret = new Hashtable(filename_DataFileInfo.Count);

				foreach (GenericDataProvider.DataFileInfo dfi in filename_DataFileInfo.Values)
				{
					if (ret.ContainsKey(dfi.NombreFichero)==false)
					{
						TableSchemasItem t = (TableSchemasItem)dfi.OptionalFileInfo;
						ret.Add(dfi.NombreFichero, t.IdLayer);
					}
				}
				return ret;
			}

			/// <summary>
			/// Returns a copy, so callers cannot change the list held here.
			/// </summary>
			public string[] GetFilenamesFromIdLayer(long idLayer)
			{
				StringCollection files = (StringCollection)layer_filename[idLayer];
				if (files == null || files.Count == 0)
					return null;

				string[] filenames = new string[files.Count];
				files.CopyTo(filenames, 0);
				return filenames;
			}

			public void Clear()
			{
				layer_filename.Clear();
				filename_DataFileInfo.Clear();
			}

			/// <summary>
			/// Gives the same result as GetDataFileInfo, which also yields null for a missing name.
			/// </summary>
			public GenericDataProvider.DataFileInfo getDataInfoByFileName(string fileName)
			{
				if (filename_DataFileInfo.Contains(fileName))
					return (GenericDataProvider.DataFileInfo)filename_DataFileInfo[fileName];
				return null;
			}


			public bool exitsFiles()
			{
				return (filename_DataFileInfo.Count > 0);
			}
		}

	}
}
