using System.Collections.Generic;
using UnityEngine;

using SQLite4Unity3d;
using System;
using System.IO;

using System.Linq;

using SimpleJSON;

public class LocalDB
{

    public static string local_db = "LocalDB001.db";
	public static string server_url = "http://dashboard.example/duckrace/scripts001/";


	private SQLite4Unity3d.SQLiteConnection _connection;
	private string databaseName;

	public bool isAdmin;
	public bool isBetaTester;

    private string streamingPath;
	private string persistentPath;

	public class Version
	{
		[PrimaryKey]
		public string name { get; set; }
		public string last_change { get; set; }

	}

	public class LocalizationLanguage
	{
		[PrimaryKey]
		public string key { get; set; }
		[PrimaryKey]
		public string language { get; set; }
		public string val { get; set; }

	}

	public class app_config
	{
		[PrimaryKey]
		public string prop { get; set; }
		public string val { get; set; }

	}

	JSONNode currentAlert;
	bool gamecenter_authenticated;
	public string user_id = "0";
	public int device_type = 1;

	public LocalDB(string databaseName,string user_id)
	{

		this.databaseName = databaseName;
		this.user_id = user_id;

		streamingPath = string.Format("Assets/StreamingAssets/{0}",databaseName);
		persistentPath = string.Format("{0}/{1}", Application.persistentDataPath, databaseName);

		bool db_copied = false;

	    #if UNITY_ANDROID	        
		        device_type = 2;
		        persistentPath = Application.persistentDataPath + "/" + this.databaseName;
		        streamingPath = "jar:file://" + Application.dataPath + "!/assets/" + this.databaseName;
		        if(System.IO.File.Exists(streamingPath))
		        {
		        	Debug.Log("LocalDB: db was NOT in streamingPath");
		        } else {
		        	Debug.Log("LocalDB: db was in streamingPath");
		        }
		#endif
        Debug.Log("LocalDB: streamingPath:"+streamingPath);
        Debug.Log("LocalDB: PersistentPath:"+persistentPath);

        if (!System.IO.File.Exists(persistentPath))
        {
        	db_copied = true;
        	Debug.Log("LocalDB: db was not in persistentPath, copy now!");

        	WWW reader = new WWW(streamingPath);
        	//Wait while the file is being extracted from the jar
        	while (!reader.isDone) { }
        	Debug.Log("LocalDB: db loaded");
        	
        	if(reader.bytes != null)
        	{
        		Debug.Log("LocalDB: bytes:"+reader.bytes.Length);
				try
				{
					using (var fileStream = new FileStream(persistentPath, FileMode.Create, FileAccess.Write))
					{
						fileStream.Write(reader.bytes, 0, reader.bytes.Length);
					}
				}
				catch(Exception ex)
				{
					Debug.Log("LocalDB: Copy Fail with Exception "+ex.ToString());
				}
        	} else {
        		Debug.Log("LocalDB: Could not load DataBase from streaming assets");
        	}

        	Debug.Log("LocalDB: db written");
        } else {
        	Debug.Log("LocalDB: db was found in persistentPath");
        }


		_connection = new SQLite4Unity3d.SQLiteConnection(persistentPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create,false);

		if(db_copied)
		{
			PlayerPrefs.SetString("last_login","2019-01-01 10:00:00");			
		}
	
	}

	

	public void SyncAppConfig()
	{
		WWWFormWithChecksum form = new WWWFormWithChecksum();
		form.AddField("last_sync",GetVersion("app_config"));
		form.AddField("user_id",user_id);

		RSPostServer.Post(server_url + "sync_app_config.php",form,SyncAppConfigSucceeded);

	}

	private void SyncAppConfigSucceeded(JSONNode json, WWW www,WWWFormWithChecksum form)
	{
		if(json["error"].AsInt==0)
		{
			if(json["status"].AsInt == 1)
			{
				string last_sync = (string)json["last_sync"];

				UpdateVersion("app_config",last_sync);
				ExecuteNonQuery("DELETE FROM app_config");

				string q = "INSERT INTO app_config VALUES ";
				List<object> args = new List<object>();

				for(int i=0;i<json["app_config"].Count;i++)
				{

					if(i>0)
					{
						q+=",";	
					}


					q+="(";
					JSONNode item = json["app_config"][i];
					q+="?,?)";
					args.Add((string)item[0]);
					args.Add((string)item[1]);

					
				}
				ExecuteNonQuery(q, args.ToArray());

				Debug.Log("app_config was updated");					
			}  else {
				Debug.Log("app_config was up to date");
			}
		}
	}

	public string GetAppConfigString(string prop)
	{
		
		app_config a = _connection.Table<app_config>().Where(x => x.prop == prop).FirstOrDefault();

		if (a == null)
			return "";

		return a.val;
	}

	public int GetAppConfigInt(string prop,int defaultValue = 0)
	{
		
		app_config a = _connection.Table<app_config>().Where(x => x.prop == prop).FirstOrDefault();

		if (a == null)
			return defaultValue;

		return int.Parse(a.val);
	}




	public void ExecuteNonQuery(string query)
	{
		var cmd = _connection.CreateCommand(query);

		try
		{
			cmd.ExecuteNonQuery();
		}
		catch (Exception ex)
		{
			Debug.LogError("MySQL error: " + ex.ToString());
		}

	}

	private void ExecuteNonQuery(string query, params object[] args)
	{
		var cmd = _connection.CreateCommand(query, args);

		try
		{
			cmd.ExecuteNonQuery();
		}
		catch (Exception ex)
		{
			Debug.LogError("MySQL error: " + ex.ToString());
		}

	}

	public void ResetDB()
	{		
	}

	public string GetVersion(string name)
	{
		
		Version v = _connection.Table<Version>().Where(x => x.name == name).FirstOrDefault();

		if (v != null)
			return v.last_change;

        return "2019-01-01 00:00:00";
	}

	public void UpdateVersion(string name,string last_change)
	{

		
        Version v = _connection.Table<Version>().Where(x => x.name == name).FirstOrDefault();
        

        if (v == null) {
            _connection.InsertAll(new[] {
	                new Version {
	                    name = name,
	                	last_change = last_change
	                }});
            return;
        }

        v.last_change = last_change;

        string q = "UPDATE Version SET last_change=? WHERE name=?";
        Debug.Log("query:" + q);
        ExecuteNonQuery(q, last_change, name);
        
	}

	public LocalizationLanguage GetLocalizationForKey(string key,string language)
	{

		
        LocalizationLanguage v = _connection.Table<LocalizationLanguage>().Where(x => x.key == key && x.language == language).FirstOrDefault();
        return v;
        
	}

	public void UpdateLocalization(string key,string language,string val)
	{

		
        LocalizationLanguage v = GetLocalizationForKey(key,language);

        if (v == null) {
            _connection.InsertAll(new[] {
	                new LocalizationLanguage {
	                    key = key,
	                    language = language,
	                	val = val
	                }});
            return;
        }

        v.val = val;

        string q = "UPDATE LocalizationLanguage SET val=? WHERE key=? AND language=?";
        Debug.Log("query:" + q);
        ExecuteNonQuery(q, val, key, language);
        
	}

}
