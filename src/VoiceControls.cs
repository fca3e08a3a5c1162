/*
 * Loads an embedded tab-separated catalog of voice keys, binds one boolean config switch per key
 * and per group section, and patches the dialogue plugin's two play methods with prefixes that
 * skip playback when a key's switch or any ancestor group switch is off. Awake builds the shared
 * static policy before installing the patches. Update polls the config file and reloads it once a
 * changed stamp stays the same across two checks. The policy reads switch values at call time, so
 * reloaded values apply to later playback requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Extensions;
using UnityEngine;

namespace ValheimVoiceControls {
 [BepInPlugin(PluginGuid, PluginName, PluginVersion), BepInDependency(AudioDialoguesGuid), BepInDependency(Jotunn.Main.ModGuid)]
 public sealed class VoiceControls : BaseUnityPlugin {
  public const string PluginGuid="ValheimVoiceControls", PluginName="Valheim Voice Controls", PluginVersion="1.0.0";
  public const string AudioDialoguesGuid="Tchernobill.AudioDialogues";
  private static VoicePolicy policy;
  private Harmony harmony;private float nextCheck;private string loadedStamp;private string pendingStamp;private bool reloadErrorLogged;
  /// <summary>
  /// Scans static methods, public or not, for a non-generic void method with this name whose
  /// parameter types match the given full names in order. A second match throws, and no match
  /// throws MissingMethodException.
  /// </summary>
  internal static MethodInfo RequireMethod(Type type,string name,params string[] parameterTypeNames){
   MethodInfo found=null;
   foreach(var m in type.GetMethods(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Static)){
    if(m.Name!=name||m.ReturnType!=typeof(void)||m.IsGenericMethod) continue;
    var p=m.GetParameters();if(p.Length!=parameterTypeNames.Length) continue;
    bool ok=true;for(int i=0;i<p.Length;i++) ok&=p[i].ParameterType.FullName==parameterTypeNames[i];
    if(!ok) continue;if(found!=null) throw new InvalidOperationException("Ambiguous AudioDialogues endpoint: "+name);found=m;
   }
   return found??throw new MissingMethodException(type.FullName,name+" (expected signature)");
  }
  private void Awake(){
   // Saving on each set is off during binding so the file is written once, by the Save call below.
   var lines=VoiceCatalog.Load();Config.SaveOnConfigSet=false;
   // Keyed by section, so the policy can look up each ancestor group's switch.
   var groups=VoiceCatalog.Groups.ToDictionary(g=>g.Section,g=>Config.BindConfig(g.Section,"Enabled",true,"Off silences every line below.",false));
   policy=new VoicePolicy(lines.ToDictionary(l=>l,l=>Config.BindConfig(l.Section,l.Key,true,l.OriginalText,false)),groups);
   // The stamp is taken after this save, so the plugin's own write is not later treated as an
   // outside edit.
   Config.Save();Config.SaveOnConfigSet=true;loadedStamp=FileStamp();
   harmony=new Harmony(PluginGuid);var plugin=AccessTools.TypeByName("AudioDialogues.AudioDialoguesPlugin");
   // A prefix that returns false stops the original method from running, so the sound never plays.
   harmony.Patch(RequireMethod(plugin,"Play2D","System.String"),new HarmonyMethod(typeof(VoiceControls),nameof(Filter2D)));
   harmony.Patch(RequireMethod(plugin,"PlaySpatial","UnityEngine.MonoBehaviour","System.String"),new HarmonyMethod(typeof(VoiceControls),nameof(FilterSpatial)));
  }
  /// <summary>
  /// __1 binds the second argument, the key string after the MonoBehaviour. A null policy, as after
  /// OnDestroy, lets every call through.
  /// </summary>
  static bool FilterSpatial(string __1)=>policy==null || policy.Allows(__1);
  static bool Filter2D(string __0)=>policy==null || policy.Allows(__0);
  private string FileStamp(){
   // Ticks plus length form the stamp; a missing file gives null, which Update treats as no
   // change.
   var f=new FileInfo(Config.ConfigFilePath);return f.Exists?f.LastWriteTimeUtc.Ticks+":"+f.Length:null;
  }
  private void Update(){
   if(Time.realtimeSinceStartup<nextCheck)return;nextCheck=Time.realtimeSinceStartup+1f;
   // Returning to the loaded stamp clears any pending change.
   try{var stamp=FileStamp();if(stamp==null||stamp==loadedStamp){pendingStamp=null;return;}
    if(stamp!=pendingStamp){pendingStamp=stamp;return;} // wait once for atomic replacement to finish
    // Saving stays off during Reload so that applying the values does not rewrite the file and
    // change its stamp again; finally restores it even if Reload throws.
    Config.SaveOnConfigSet=false;try{Config.Reload();}finally{Config.SaveOnConfigSet=true;}
    loadedStamp=stamp;pendingStamp=null;reloadErrorLogged=false;Logger.LogInfo("Voice switches reloaded. Changes apply to new playback requests.");
   }catch(Exception e){if(!reloadErrorLogged)Logger.LogWarning("Could not reload voice switches; will retry: "+e.Message);reloadErrorLogged=true;}
  }
  private void OnDestroy(){policy=null;if(harmony!=null)harmony.UnpatchSelf();}
 }

 public sealed class VoiceGroup{public readonly string Section,Parent;public VoiceGroup(string section,string parent=null){Section=section;Parent=parent;}}
 public sealed class VoiceLine{public readonly string Key,Section,OriginalText;public VoiceLine(string key,string section,string originalText){Key=key;Section=section;OriginalText=originalText;}}
 public static class VoiceCatalog{
  public static readonly VoiceGroup[] Groups={new VoiceGroup("Voice"),
   new VoiceGroup("Converted Speech (random)","Voice"),new VoiceGroup("Speech (random)","Converted Speech (random)"),
 new VoiceGroup("Converted Animation (random)","Voice"),new VoiceGroup("Animation (random)","Converted Animation (random)"),
 new VoiceGroup("Converted Visual Text (on-screen)","Voice"),new VoiceGroup("Visual Text (on-screen)","Converted Visual Text (on-screen)")};

  public static List<VoiceLine> Load(){
   using(var stream=typeof(VoiceCatalog).Assembly.GetManifestResourceStream("ValheimVoiceControls.catalog.tsv")) {
    if(stream==null) throw new InvalidDataException("Missing embedded voice catalog.");
    using(var reader=new StreamReader(stream)) {
     List<VoiceLine> result=new List<VoiceLine>(); var keys=new HashSet<string>(StringComparer.OrdinalIgnoreCase); var sections=new HashSet<string>(Groups.Select(g=>g.Section),StringComparer.Ordinal);
     string line; while((line=reader.ReadLine())!=null){
      if(line.Length==0||line[0]=='#') continue;
      var cells=line.Split(new[]{'\t'},3);
      // A row needs three tab-separated cells, and the third may hold further tabs. The section
      // must be a known group, and the key must be unique ignoring case. For example,
      // "k\tVoice\ttext" is accepted once.
      if(cells.Length!=3||!sections.Contains(cells[1])||!keys.Add(cells[0])) throw new InvalidDataException("Invalid voice catalog row: "+line);
      result.Add(new VoiceLine(cells[0],cells[1],cells[2]));
     }
     if(result.Count!=738) throw new InvalidDataException("Expected exactly 738 voice keys.");return result;
    }
   }
  }
 }

 public sealed class VoicePolicy {
  // Top-level and group switches suppress every descendant.
  private readonly Dictionary<string,Func<bool>> allowed;
  public VoicePolicy(Dictionary<VoiceLine,ConfigEntry<bool>> lines,Dictionary<string,ConfigEntry<bool>> groups){
   allowed=new Dictionary<string,Func<bool>>(StringComparer.OrdinalIgnoreCase);
   foreach(var line in lines){
    // For a line in "Speech (random)" the chain holds its own entry, then the entries for "Speech
    // (random)", "Converted Speech (random)" and "Voice", ending when Parent is null.
    var chain=new List<ConfigEntry<bool>>{line.Value};for(var s=line.Key.Section;s!=null;s=VoiceCatalog.Groups.First(g=>g.Section==s).Parent) chain.Add(groups[s]);
    // The closure reads each entry's Value on every call, so a config reload takes effect without
    // rebuilding the policy.
    allowed[line.Key.Key]=()=>chain.All(e=>e.Value);
   }
  }
  /// <summary>
  /// Keys missing from the catalog are always allowed.
  /// </summary>
  public bool Allows(string key)=>!allowed.TryGetValue(key,out var rule)||rule();
 }
}
