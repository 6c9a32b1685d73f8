/*
 * Binds a local ESRI shapefile to the map's feature content. SetSource splits a path into the
 * shapefile source's name and folder, then checks that the shape, dbf and index files exist;
 * RetrieveData then reads through the handler built over that same source object. The existence
 * result is kept in m_FileFound, so SetSource must run before RetrieveData. A missing file or a
 * read error is logged and leaves the content marked up to date and not being retrieved, so
 * nothing stays pending.
 */
using System;
using System.IO;
namespace libGIS
{
#pragma warning disable 1591
	internal class CarbonToolsESRIContent : CarbonToolsFeatureContent
	{

		/// Cache for ShapeFile source
		private CarbonTools.Content.ESRI.Shape.SourceShapeFile m_SourceShapeFile;
		
		/// Cache for ShapeFile content retrieval
		private CarbonTools.Content.ESRI.Shape.HandlerShapeFile m_HandlerShapeFile;

		/// Event handler
		private EventHandler        m_OperationDoneHandler;

		/// Indicator
		private bool                m_FileFound;

		/// <summary>
		/// The bounding box starts as a zero extent in the given CRS. The handler's OperationDone
		/// goes to the base class's OnOperationDone, and the delegate is kept in a field so Dispose
		/// can detach that same instance.
		/// </summary>
		public CarbonToolsESRIContent(CarbonToolsMap map, BravozaSource source, string crs) : base(map, source)
		{
			m_SourceShapeFile = new CarbonTools.Content.ESRI.Shape.SourceShapeFile();
			m_HandlerShapeFile = new CarbonTools.Content.ESRI.Shape.HandlerShapeFile(m_SourceShapeFile);
			m_SourceShapeFile.BBox = new CarbonTools.BoundingBox(0.0, 0.0, 0.0, 0.0, crs);
			m_OperationDoneHandler = new EventHandler(OnOperationDone);
			m_HandlerShapeFile.OperationDone += m_OperationDoneHandler;
			m_FileFound = false;
		}		
		
		/// <summary>
		/// Called here only from the finalizer; it releases loaded features and detaches the
		/// completion handler.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(m_HandlerShapeFile.Data != null)
			{
				m_HandlerShapeFile.Data.ClearData();
			}
			m_HandlerShapeFile.OperationDone -= m_OperationDoneHandler;
		}
		
		~CarbonToolsESRIContent()
		{
			this.Dispose(false);
		}

		public override bool IsWebSource()
		{
			return false;
		}
		
		public override string SourceName()
		{
			return m_SourceShapeFile.FileName;
		}
		
		public override CarbonTools.Content.HandlerObject Handler()
		{
			return m_HandlerShapeFile;
		}
		
		public override CarbonToolsModes GetMode()
		{
			return CarbonToolsModes.CARBONTOOLS_MODE_ESRI;
		}
		
		/// <summary>
		/// Example: "C:\data\roads.shp" gives FileName "roads.shp" and FilePath "C:\data", while a
		/// bare "roads.shp" gives an empty FilePath. A backslash is searched first, so a forward
		/// slash counts only when no backslash appears. Null or empty input leaves the earlier
		/// source and m_FileFound unchanged.
		/// </summary>
		public override void SetSource(string source)
		{
			if(source == null || source == String.Empty)
			{
				return;
			}
		    int index;
			index = source.LastIndexOf('\\');
			if(index == -1)
			{
				index = source.LastIndexOf('/');
			}
			string fileName;
			string filePath = null;
			if(index == -1)
			{
				fileName = source;
			}
			else
			{
				fileName = source.Substring(index + 1);
				filePath = source.Substring(0, index);
			}
			m_SourceShapeFile.FileName = fileName;
			if(filePath != null)
			{
				m_SourceShapeFile.FilePath = filePath;
			}
			else
			{
				m_SourceShapeFile.FilePath = "";
			}
			// The files are checked in the order shape, dbf, index, and the first missing one
			// stops the check with m_FileFound false, so m_FileFound ends true only when all three
			// exist.
			for(int i = 0; i < 3; ++i)
			{
				string file;
				if(i == 0)
				{
					file = m_SourceShapeFile.ShapeFile;
				}
				else if(i == 1)
				{
					file = m_SourceShapeFile.DbfFile;
				}
				else
				{
					file = m_SourceShapeFile.IndexFile;
				}
				m_FileFound = File.Exists(file);
				if(!m_FileFound)
				{
					CarbonTools.MessagesLog.Add("File not found (" + file + ")");
					IsUpToDate = true;
					IsBeingRetrieved = false;
					return;
				}
			}
		}
		
		/// <summary>
		/// Splits the path as SetSource does. Without a separator, the stored path is not compared.
		/// </summary>
		public override bool IsSource(string source)
		{
			if(source == null)
			{
				return false;
			}
		    int index;
			index = source.LastIndexOf('\\');
			if(index == -1)
			{
				index = source.LastIndexOf('/');
			}
			string fileName;
			string filePath;
			if(index == -1)
			{
				fileName = source;
				filePath = null;
			}
			else
			{
				fileName = source.Substring(index + 1);
				filePath = source.Substring(0, index);
				if(m_SourceShapeFile.FilePath == null)
				{
					return false;
				}
				if(!string.Equals(m_SourceShapeFile.FilePath, filePath, System.StringComparison.CurrentCultureIgnoreCase))
				{
					return false;
				}
			}
			// Both parts compare ignoring case under the current culture, so "C:\Data\Roads.SHP"
			// matches a source set from "c:\data\roads.shp".
			if(m_SourceShapeFile.FileName == null)
			{
				return false;
			}
			if(!string.Equals(m_SourceShapeFile.FileName, fileName, System.StringComparison.CurrentCultureIgnoreCase))
			{
				return false;
			}
			return true;
		}

		public override CarbonTools.BoundingBox GetBoundingBox()
		{
			return m_SourceShapeFile.BBox;
		}
		
		public override void RetrieveData()
		{
			// Without all companion files the read is skipped and the content is reported as
			// finished rather than retried.
			if(!m_FileFound)
			{
				IsUpToDate = true;
				IsBeingRetrieved = false;
				return;
			}
			try
			{
				m_HandlerShapeFile.ReadFile();
			}
			 catch (CarbonTools.CarbonToolsException ex)
			 {
				 CarbonTools.MessagesLog.Add(ex.Message);
				 IsUpToDate = true;
				 IsBeingRetrieved = false;
			 }
			catch
			{
				string msg = "Error retrieving data from " + this.SourceName();
				IsUpToDate = true;
				IsBeingRetrieved = false;
				CarbonTools.MessagesLog.Add(msg);
			}
		}
	}	
#pragma warning restore 1591
}
