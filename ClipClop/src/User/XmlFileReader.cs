/*
 * Loads an XML file into a caller-supplied XmlDocument, validating it against the schema file
 * given at construction. Read collects load exceptions and non-warning validation errors into a
 * list that is cleared on each call, and returns true only when that list stays empty.
 * GetErrorMessage formats the list from the most recent Read, so it is meaningful only after Read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using ClipClop.Properties;

namespace ClipClop.User
{
	internal class XmlFileReader
	{
		/// <summary>
		/// The count is checked before each append, so at most 11 messages are listed before "
		/// ...".
		/// </summary>
		private const int MAX_ERROR_COUNT_ = 10;

		private readonly string xsdpath_;

		private string lastReadFile_;

		private List<string> errorMessages_ = new List<string>();

		public XmlFileReader(string xsdpath)
		{
			xsdpath_ = xsdpath;
		}

		public bool Read(XmlDocument doc, string filepath)
		{
			errorMessages_.Clear();
			lastReadFile_ = filepath;
			try
			{
				XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
				XmlReader schema = XmlReader.Create(xsdpath_);
				xmlReaderSettings.IgnoreComments = true;
				xmlReaderSettings.IgnoreWhitespace = true;
				xmlReaderSettings.Schemas.Add(null, schema);
				schema.Close();
				// With a handler attached, validation errors are collected instead of thrown, so
				// loading goes on and every error is gathered.
				xmlReaderSettings.ValidationEventHandler += SchemaValidationHandler;
				xmlReaderSettings.ValidationType = ValidationType.Schema;
				using (XmlReader xmlReader = XmlReader.Create(filepath, xmlReaderSettings))
				{
					doc.Load(xmlReader);
					xmlReader.Close();
				}
			}
			catch (Exception ex)
			{
				// Load failures such as a missing file, malformed XML or an unreadable schema land
				// here as a single message.
				errorMessages_.Add(ex.Message);
				return false;
			}
			if (errorMessages_.Count <= 0)
			{
				return true;
			}
			return false;
		}

		private void SchemaValidationHandler(object sender, ValidationEventArgs e)
		{
			// Warnings are dropped. Errors record the line, position and message.
			if (e.Severity != XmlSeverityType.Warning)
			{
				errorMessages_.Add(string.Format(Resources.MSG004, e.Exception.LineNumber, e.Exception.LinePosition, e.Message));
			}
		}

		public string GetErrorMessage()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(Resources.EF008);
			stringBuilder.AppendLine(lastReadFile_ + Environment.NewLine);
			int count = 0;
			foreach (string errorMessage in errorMessages_)
			{
				if (count > MAX_ERROR_COUNT_)
				{
					stringBuilder.AppendLine(" ...");
					break;
				}
				stringBuilder.AppendLine(" " + errorMessage);
				count++;
			}
			return stringBuilder.ToString();
		}
	}
}
