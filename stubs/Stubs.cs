// Stand-ins for Unity, BepInEx, Jotunn, HarmonyX and AudioDialogues: only what the plugin calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;

namespace UnityEngine {
 /// <summary>
 /// Invokes the method on this object only and is silent when it is missing, unlike Unity, which
 /// sends it to every component of the GameObject and by default logs an error.
 /// </summary>
 public class MonoBehaviour{public void SendMessage(string methodName)=>GetType().GetMethod(methodName,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic)?.Invoke(this,null);}
 /// <summary>
 /// A writable field that never advances on its own, unlike Unity's read-only clock.
 /// </summary>
 public static class Time{public static float realtimeSinceStartup;}
}
namespace BepInEx {
 public class BepInPlugin:Attribute{public readonly string GUID;public BepInPlugin(string guid,string name,string version){GUID=guid;}}
 [AttributeUsage(AttributeTargets.Class,AllowMultiple=true)] public class BepInDependency:Attribute{public BepInDependency(string guid){}}
 public class ManualLogSource{public void LogInfo(object data)=>Console.WriteLine(data);public void LogWarning(object data)=>Console.WriteLine(data);}
 public class BaseUnityPlugin:UnityEngine.MonoBehaviour{
  public ConfigFile Config{get;}protected ManualLogSource Logger{get;}=new ManualLogSource();
  protected BaseUnityPlugin(){Config=new ConfigFile("BepInEx/config/"+GetType().GetCustomAttribute<BepInPlugin>().GUID+".cfg");}
 }
}
namespace BepInEx.Configuration {
 public class ConfigEntry<T>{public T Value;}
 public class ConfigFile{
  readonly Dictionary<string,ConfigEntry<bool>> entries=new Dictionary<string,ConfigEntry<bool>>();readonly Dictionary<string,bool> saved;
  public string ConfigFilePath{get;}public bool SaveOnConfigSet{get;set;}=true;
  public ConfigFile(string configPath){ConfigFilePath=configPath;saved=Read();}
  Dictionary<string,bool> Read(){
   var read=new Dictionary<string,bool>();if(!File.Exists(ConfigFilePath))return read;
   foreach(var line in File.ReadAllLines(ConfigFilePath)){var i=line.IndexOf(" = ");if(i>0)read[line.Remove(i)]=bool.Parse(line.Substring(i+3));}
   return read;
  }
  public ConfigEntry<bool> Bind(string section,string key,bool defaultValue,string description){
   var id="["+section+"]"+key;var entry=entries[id]=new ConfigEntry<bool>{Value=saved.TryGetValue(id,out var v)?v:defaultValue};if(SaveOnConfigSet)Save();return entry;
  }
  public void Save(){Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));File.WriteAllLines(ConfigFilePath,entries.Select(e=>e.Key+" = "+e.Value.Value));}
  public void Reload(){foreach(var r in Read())if(entries.TryGetValue(r.Key,out var entry))entry.Value=r.Value;}
 }
}
namespace Jotunn { public static class Main{public const string ModGuid="com.jotunn.jotunn";} }
namespace Jotunn.Extensions {
 /// <summary>
 /// Ignores synced, which in Jotunn marks the entry for server sync.
 /// </summary>
 public static class ConfigFileExtensions{public static ConfigEntry<bool> BindConfig(this ConfigFile config,string section,string key,bool defaultValue,string description,bool synced)=>config.Bind(section,key,defaultValue,description);}
}
namespace HarmonyLib { public static class HarmonyExtensions{public static void UnpatchSelf(this Harmony harmony)=>harmony.UnpatchAll(harmony.Id);} }
namespace AudioDialogues {
 public static class AudioDialoguesPlugin{
  public static readonly List<string> Played=new List<string>();
  [MethodImpl(MethodImplOptions.NoInlining)] public static void Play2D(string key)=>Played.Add(key);
  [MethodImpl(MethodImplOptions.NoInlining)] public static void PlaySpatial(UnityEngine.MonoBehaviour speaker,string key)=>Played.Add(key);
 }
}
