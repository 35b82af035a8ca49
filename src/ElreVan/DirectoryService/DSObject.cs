/*
 * Copies four null-terminated UTF-16 strings from native memory into managed strings at
 * construction and exposes them read-only; disposing runs an empty release step and then
 * suppresses finalization.
 */
using System;

namespace ElreVan.DirectoryService
{
	public class DSObject : IDisposable
	{
		string m_strClass;
		string m_strADsPath;
		string m_strName;
		string m_strUPN;

		/// <summary>
		/// Each pointer must reference a null-terminated string that stays readable during this
		/// call; the text is copied, so callers may free those buffers afterwards.
		/// </summary>
		public unsafe DSObject(char* lpwszClass, char* lpwszADsPath, char* lpwszName, char* lpwszUPN)
		{
			//lpwszClass is Unicode String
			m_strClass = new string(lpwszClass);
			m_strADsPath = new string(lpwszADsPath);
			m_strName = new string(lpwszName);
			m_strUPN = new string(lpwszUPN);
		}

		private void ReleaseResources()
		{
		}

		public string Class
		{
			get { return m_strClass; }
		}
		public string ADsPath
		{
			get { return m_strADsPath; }
		}
		public string Name
		{
			get { return m_strName; }
		}
		public string UPN
		{
			get { return m_strUPN; }
		}

		//IDisposable
		protected virtual void Dispose(bool bDisposing)
		{
			if (bDisposing)
			{
				ReleaseResources();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
