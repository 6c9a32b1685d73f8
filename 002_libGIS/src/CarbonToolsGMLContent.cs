/*
 * Binds a single local GML file to the map's feature content. SetSource stores the file's name and
 * folder in the GML source and checks that the full file name exists. RetrieveData then picks a
 * schema setting from the parse mode and reads through the handler built over that source.
 * m_FileFound carries the existence check from SetSource to RetrieveData, so SetSource must come
 * first. A missing file or read error is logged and leaves the content up to date and not being
 * retrieved.
 */
using System;
using System.IO;
using System.Xml.Schema;
namespace libGIS
{
#pragma warning disable 1591
	internal class CarbonToolsGMLContent : CarbonToolsFeatureContent
	{
		/// Cache for GML file source
		private CarbonTools.Content.OGC.GML.SourceGMLFile m_SourceGMLFile;
		
		/// Cache for GML file content retrieval
		private CarbonTools.Content.OGC.GML.HandlerGMLFile m_HandlerGMLFile;

		/// GML parse mode
		private ParseModes m_ParseMode;

		/// Event handler
		private EventHandler    m_OperationDoneHandler;

		/// Indicator
		private bool                        m_FileFound;

		public CarbonToolsGMLContent(CarbonToolsMap map, BravozaSource source, string crs) : base(map, source)
		{
			m_SourceGMLFile = new CarbonTools.Content.OGC.GML.SourceGMLFile();
            m_HandlerGMLFile = new CarbonTools.Content.OGC.GML.HandlerGMLFile(m_SourceGMLFile);
			m_SourceGMLFile.BBox = new CarbonTools.BoundingBox(0.0, 0.0, 0.0, 0.0, crs);
			// The parse mode starts as PARSEMODE_NONE, which makes RetrieveData read with schema
			// use off.
			m_ParseMode = ParseModes.PARSEMODE_NONE;
			m_OperationDoneHandler = new EventHandler(OnOperationDone);
			m_HandlerGMLFile.OperationDone += m_OperationDoneHandler;
			m_FileFound = false;
		}		
		protected virtual void Dispose(bool disposing)
		{
			if(m_HandlerGMLFile.Data != null)
			{
				m_HandlerGMLFile.Data.ClearData();
			}
		}
		
		~CarbonToolsGMLContent()
		{
			this.Dispose(false);
		}
		
		/// <summary>
		/// Splits the path like the shapefile content: "D:\gml\parcels.gml" gives name
		/// "parcels.gml" and folder "D:\gml", and with no separator the folder is empty. Null or
		/// empty input changes nothing.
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
			m_SourceGMLFile.FileName = fileName;
			if(filePath != null)
			{
				m_SourceGMLFile.FilePath = filePath;
			}
			else
			{
				m_SourceGMLFile.FilePath = "";
			}
			m_FileFound = File.Exists(this.SourceName());
			if(!m_FileFound)
			{
				CarbonTools.MessagesLog.Add("Error retrieving data from " + this.SourceName());
				IsUpToDate = true;
				IsBeingRetrieved = false;
				return;
			}
		}
		
		/// <summary>
		/// The whole string is compared with FullFileName rather than split into folder and name,
		/// ignoring case under the current culture.
		/// </summary>
		public override bool IsSource(string source)
		{
			if(source == null)
			{
				return false;
			}
		    if(string.Equals(this.SourceName(), source, StringComparison.CurrentCultureIgnoreCase))
			{
				return true;
			}
			return false;
		}

		public override CarbonTools.BoundingBox GetBoundingBox()
		{
			return m_SourceGMLFile.BBox;
		}
		
		public override bool IsWebSource()
		{
			return false;
		}
		
		public override string SourceName()
		{
			return m_SourceGMLFile.FullFileName;
		}
		
		public override CarbonTools.Content.HandlerObject Handler()
		{
			return m_HandlerGMLFile;
		}
		
		public override CarbonToolsModes GetMode()
		{
			return CarbonToolsModes.CARBONTOOLS_MODE_GML;
		}

		public override ParseModes GetParseMode()
		{
			return m_ParseMode;
		}
		
		public override void RetrieveData()
		{
			// A file that was not found at SetSource is reported as finished without any read.
			if(!m_FileFound)
			{
				IsUpToDate = true;
				IsBeingRetrieved = false;
				return;
			}
			// GML2 and GML3 each load the matching GML feature schema into a fresh schema set and
			// turn schema use on; any other mode clears the schemas and turns schema use off.
			if(m_ParseMode == ParseModes.PARSEMODE_GML2)
			{
				XmlSchemaSet schemaSet = new XmlSchemaSet();
				schemaSet.Add("http://schemas.opengis.net/gml/2.1.2/feature", "http://schemas.opengis.net/gml/2.1.2/feature.xsd");
				m_SourceGMLFile.Schemas = schemaSet;
				m_HandlerGMLFile.UseSchema = true;
			}
			else if(m_ParseMode == ParseModes.PARSEMODE_GML3)
			{
				XmlSchemaSet schemaSet = new XmlSchemaSet();
				schemaSet.Add("http://schemas.opengis.net/gml/3.1.1/base/feature", "http://schemas.opengis.net/gml/3.1.1/base/feature.xsd");
				m_SourceGMLFile.Schemas = schemaSet;
				m_HandlerGMLFile.UseSchema = true;
			}
			else
			{
				m_SourceGMLFile.Schemas = null;
				m_HandlerGMLFile.UseSchema = false;
			}
			try
			{
				m_HandlerGMLFile.ReadFile();
			}
			 catch (CarbonTools.CarbonToolsException ex)
			 {
				 CarbonTools.MessagesLog.Add(ex.Message);
				 IsUpToDate = true;
				 IsBeingRetrieved = false;
			 }
			catch
			{
				CarbonTools.MessagesLog.Add("Error retrieving data from " + this.SourceName());
				IsUpToDate = true;
				IsBeingRetrieved = false;
			}
		}
	
	}	
#pragma warning restore 1591
}
