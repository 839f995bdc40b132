/*
 * Static helpers that find files and assets relative to the project folder above
 * Application.dataPath, and find types by reflection. GetAtPathRecursive calls GetAtPath for each
 * folder and then recurses into subfolders using absolute paths. GetAtPath turns an absolute path
 * back into an Assets-relative one and loads each file through Resources.LoadAssetAtPath.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System;
using UnityEngine;

public class ZalvovexAssets {
	public static T LoadAssetFromFileName<T>(string name) where T : class {
	return null;
	}
	
	public static string GetFullPathForAsset(string name) {
		return null;
	}

	public static string[] GetDirectoriesAt(string path, bool dirNameOnly=false) {
		string[] ret = Directory.GetDirectories(Application.dataPath + "/../" + path);

		// Full paths are cut down to their last segment after backslashes are normalized, so a
		// path ending in Assets\Levels gives Levels.
		if(dirNameOnly) {
			for(int i=0; i<ret.Length; i++) {
				string[] sections = ret[i].Replace("\\", "/").Split('/');
				ret[i] = sections[sections.Length - 1];
			}
		}

		return ret;
	}

	/**
	 * Return all assets of type T in path and all subpaths recursively
	 */
	public static T[] GetAtPathRecursive<T>(string path, bool absolute=false,
			string extensionHint=null) {
		// Results are inserted at the front, so files from deeper folders come before their
		// parents' files. An exception in one subfolder is logged and that subfolder is skipped
		// instead of ending the search.
		List<T> ret = new List<T>();

		T[] currResources = GetAtPath<T>(path, absolute, extensionHint);
		ret.InsertRange(0, currResources);
		
		if(!absolute) {
			foreach(var dir in Directory.GetDirectories(Application.dataPath + "/../" + path)) {
				try {
					var allResources = GetAtPathRecursive<T>(
							dir.Replace("\\", "/") + "/", true, extensionHint);
					ret.InsertRange(0, allResources);
				} catch(Exception e) {
					Debug.LogError(e.ToString());
				}
			}
		} else {
			// Recursive calls pass absolute as true, so from the second level on the folder path
			// is used as is rather than being joined to the project root.
			foreach(var dir in Directory.GetDirectories(path)) {
				try {
					var allResources = GetAtPathRecursive<T>(
							dir.Replace("\\", "/") + "/", true, extensionHint);
					ret.InsertRange(0, allResources);
				} catch(Exception e) {
					Debug.LogError(e.ToString());
				}
			}
		}
		
		return ret.ToArray();
	}

	/**
	 * Get all assets of type T in a resources path
	 */
	public static T[] GetAtPath<T>(string path, bool absolute=false,
			string extensionHint=null) {
		if(absolute) {
			var relativePath = System.IO.Path.GetFullPath(path);
			var currPath = System.IO.Path.GetFullPath(Application.dataPath);
			
			// Replaces the full dataPath prefix with Assets, so a path such as
			// /proj/Assets/Sprites/ becomes Assets/Sprites/.
			path = relativePath.Replace(currPath, "Assets");
		}

		path = path.Replace("\\", "/");
		
	    ArrayList al = new ArrayList();
		
		
	    string[] fileEntries = Directory.GetFiles(Application.dataPath + "/../" + path);
	    foreach(string fileName in fileEntries) {
			// extensionHint is a substring test on the whole path, so .png also matches
			// a.png.meta.
			if(extensionHint != null && !fileName.Contains(extensionHint)) {
				continue;
			}

			string temp = fileName.Replace("\\", "/");
	        int index = temp.LastIndexOf("/")+1;
			string localPath = path;

	        // The folder path and the file name are joined with no separator, so path must end
	        // with a slash; the recursive calls add one.
	        if (index > 0)
	        localPath += temp.Substring(index);
	            
	        
	        UnityEngine.Object t = Resources.LoadAssetAtPath(localPath, typeof(T));
	        
	        if (t != null)
	        al.Add(t);
	    }
	    T[] result = new T[al.Count];
	    for (int i=0;i<al.Count;i++)
	    result[i] = (T)al[i];

	    return result;

	}

	/**
	 * Gets all classes implementing or inheriting from T via reflection
	 * For example, this could be used to get a list of scripts implementing 
	 * an interface
	 */
	public static List<Type> GetScriptsOfType<T>() {
		Type looking = typeof(T);
		Assembly ass = Assembly.GetAssembly(looking);
		Type[] types = ass.GetTypes();

		List<Type> ret = new List<Type>();
		foreach(Type type in types) {
			// For an interface, every type assignable to T except T itself is added. The
			// base-chain walk below adds classes that derive from T at any depth. Only T's own
			// assembly is searched.
			if(looking.IsInterface && type != looking && looking.IsAssignableFrom(type)) {
				ret.Add(type);
			}

			Type curr = type.BaseType;
			while(curr != null) {
				if(curr == looking) {
					ret.Add(type);
				}

				curr = curr.BaseType;
			}
		}

		return ret;
	}

	public static void LinkOrCopyFile(string source, string dest) {
	}

	public static void LinkOrCopyDirectory(string sourceDirName, string destDirName, bool copySubDirs) {
	}
}
