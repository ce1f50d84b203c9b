/*
 * Keeps a list of backup folder paths in install.xml under Folder.BackupFolder, as path elements
 * under one sanfriendpathlist root, and separately pulls attributes out of an XML string. Each
 * list operation loads the file, gets or creates the root through XmlTool, reads, appends or
 * removes path children, then saves. HasExists keeps inserts free of exact-text duplicates.
 * Failures are logged through Common.LogException rather than thrown, except in
 * DeleteXMLForBackupPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace quameVik.CoreFoundation {
	
	public static class XmlHelper{

		private static string Xml_Path = Path.Combine(Folder.BackupFolder, "install.xml");

		/// <summary>
		/// Writes msg to a uniquely named temp file so Common.XmlLoader can parse it, then returns
		/// attributes keyed case-insensitively. If the root has children, it collects the
		/// attributes of each child named subnode; a childless root yields its own non-empty
		/// attributes. A repeated attribute name makes Dictionary.Add throw, which is caught and
		/// logged, so the entries gathered so far are returned.
		/// </summary>
		public static Dictionary<string,string> GetXmlNodeValue(string msg,string node,string subnode){
			Dictionary<string,string> dicResult = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (!string.IsNullOrEmpty (msg)) {
				try{
					string strTempFlds = Folder.GetTempFilePath();
					Folder.CheckFolder (strTempFlds);
					string strTempPath = Path.Combine(strTempFlds,Guid.NewGuid().ToString() + ".xml");
					File.WriteAllText(strTempPath, msg);
					if (File.Exists(strTempPath)) {
						XmlDocument doc = Common.XmlLoader(strTempPath);
						// The first child can be an XML declaration rather than the element, so a
						// name mismatch falls back to the second child.
						XmlNode nodes = doc.ChildNodes [0];
						if(nodes==null)return dicResult;
						if (!nodes.Name.Equals (node, StringComparison.OrdinalIgnoreCase)) {
							nodes = doc.ChildNodes [1];
						}
						if (node != null) {
							if (nodes.HasChildNodes) {
								foreach (XmlNode xn in nodes) {
									if (xn.LocalName.Equals (subnode, StringComparison.OrdinalIgnoreCase)) {
										foreach (XmlAttribute xa in xn.Attributes) {
											if (!string.IsNullOrEmpty (xa.Name)) {
												dicResult.Add (xa.Name, xa.Value);
											}
										}
									}
								}
							} else {
								foreach (XmlAttribute xa in nodes.Attributes) {
									if (!string.IsNullOrEmpty (xa.Name) && !string.IsNullOrEmpty (xa.Value)) {
										dicResult.Add (xa.Name, xa.Value);
									}
								}

							}
						}
					}
					// Removes the whole temp folder, including the file just written.
					if(Directory.Exists(strTempFlds)) Directory.Delete(strTempFlds, true);
				}catch(Exception ex1){
					Console.Write (ex1);
                    Common.LogException(ex1.ToString(), "BkUtilty.GetPhoneInfo");
				}
			}
			return dicResult;
		}

		public static List<string> LoadBackUpListFromXML(){
			List<string> lstPath = new List<string> ();
			string backupxml = Xml_Path;
			try{
				if(File.Exists(backupxml)){
					XmlDocument doc = Common.XmlLoader (backupxml);
					// Each root child adds its text in file order; a missing file gives an empty
					// list.
					foreach (XmlNode a in XmlTool(doc).ChildNodes){
						lstPath.Add (a.InnerText);
					}
				}
			}catch(Exception ex){
				Common.LogException (ex.ToString (), "LoadBackUpListFromXML");
			}
			return lstPath;
		}

		public static void InsertXMForBackupPath(string strFolder){
			if (string.IsNullOrEmpty (strFolder) || !Directory.Exists (strFolder))
				return;
			List<string> lstFolders = new List<string> ();
			lstFolders.Add (strFolder);
			InsertXMForBackupPath (lstFolders);
		}

		public static void InsertXMForBackupPath(List<string> lstFolders){
			try{
				string backupxml = Xml_Path;
				// With an existing file, paths already present by exact text are skipped; a new
				// file receives every path in lstFolders, including repeats within the list.
				if(File.Exists(backupxml)){
					XmlDocument doc = Common.XmlLoader (backupxml);
					foreach (string BackupPath in lstFolders) {
						if (!HasExists (doc, BackupPath)) {
							XmlElement xe2 = doc.CreateElement ("path");
							XmlText xt2 = doc.CreateTextNode (BackupPath);
							xe2.AppendChild (xt2);
							XmlTool(doc).AppendChild (xe2);
						}
					}
					doc.Save (backupxml);
					doc = null;
				}else{
					XmlDocument doc=new XmlDocument();
					doc.AppendChild (doc.CreateElement ("sanfriendpathlist"));
					foreach (string BackupPath in lstFolders) {
						XmlElement xe2 = doc.CreateElement ("path");
						XmlText xt2 = doc.CreateTextNode (BackupPath);
						xe2.AppendChild (xt2);
						XmlTool(doc).AppendChild (xe2);
					}
					doc.Save (backupxml);
					doc = null;
				}
			}catch(Exception ex){
				Common.LogException (ex.ToString (), "InsertXMForBackupPath");
			}
		}

		public static void DeleteXMLForBackupPath(string strPath){
			string backupxml = Xml_Path;
			if(File.Exists(backupxml)){
				XmlDocument doc = Common.XmlLoader(backupxml);
				XmlNode  deleteNode = null;
				// Keeps the last exact, case-sensitive match, so one entry at most is removed per
				// call, and the file is saved only when something matched.
				foreach (XmlNode a in XmlTool(doc).ChildNodes){
					if (a.InnerText == strPath) {
						deleteNode = a;
					}
				}
				if (deleteNode != null) {
					XmlTool(doc).RemoveChild (deleteNode);
					doc.Save(backupxml);
					doc = null;
				}
			}
		}

		private static bool HasExists(XmlDocument doc,string BackupPath){
			bool isHasExist = false;
			foreach (var a in XmlTool(doc).ChildNodes) {
				if (((XmlNode)a).InnerText == BackupPath) {
					isHasExist = true;
				}
			}
			return isHasExist;
		}

		/// <summary>
		/// Returns the first child after making sure it is a sanfriendpathlist element; if the
		/// first child is anything else, all content is removed and an empty root is added.
		/// </summary>
		private static XmlNode XmlTool(XmlDocument xmldoc){
			try{
				if(xmldoc.ChildNodes.Count == 0 || xmldoc.ChildNodes [0].Name != "sanfriendpathlist"){
					if (xmldoc.ChildNodes.Count > 0) {
						xmldoc.RemoveAll ();
					}
					xmldoc.AppendChild (xmldoc.CreateElement ("sanfriendpathlist"));
				}
			}catch(Exception ex){
				Common.LogException (ex.ToString (), "XmlTool");
			}
			return xmldoc.ChildNodes [0];
		}

	}

}
