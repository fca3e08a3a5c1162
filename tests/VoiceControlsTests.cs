/*
 * Wakes the plugin on a fresh config, then rewrites entries in the file it saved and counts,
 * through Plays, how many of two play calls per key get through.
 */
using System.IO;
using UnityEngine;
using ValheimVoiceControls;
using Xunit;
using static AudioDialogues.AudioDialoguesPlugin;

public class VoiceControlsTests {
 const string Config="BepInEx/config/ValheimVoiceControls.cfg",Converted="[Converted Speech (random)]Enabled = ",Animation="[Animation (random)]Enabled = ";
 static void Edit(VoiceControls plugin,params string[] changes){
  // Replaces text in pairs of old and new, then moves realtimeSinceStartup on by 1.5 seconds
  // before each of two Update calls.
  var text=File.ReadAllText(Config);for(int i=0;i<changes.Length;i+=2) text=text.Replace(changes[i],changes[i+1]);File.WriteAllText(Config,text);
  for(int i=0;i<2;i++){Time.realtimeSinceStartup+=1.5f;plugin.SendMessage("Update");}
 }
 /// <summary>
 /// Played only grows for a call that is not stopped, so the result is 0 to 2, and removing those
 /// entries keeps counts from carrying over between asserts.
 /// </summary>
 static int Plays(string key){Play2D(key);PlaySpatial(null,key);return Played.RemoveAll(k=>k==key);}
 [Fact] public void SwitchesApplyWhileTheGameRuns(){
  if(File.Exists(Config)) File.Delete(Config);var plugin=new VoiceControls();plugin.SendMessage("Awake");
  try{
   Assert.Equal(2,Plays("voice1"));
   Edit(plugin,"voice1 = True","voice1 = False");
   Assert.Equal(0,Plays("voice1")+Plays("VOICE1"));
   Assert.Equal(4,Plays("voice2")+Plays("not in the catalog"));
   Edit(plugin,Animation+"True",Animation+"False");
   Assert.Equal(2,Plays("voice2"));
   Edit(plugin,Converted+"True",Converted+"False");
   Assert.Equal(0,Plays("voice2"));
   Edit(plugin,Converted+"False",Converted+"True","voice3 = True","voice3 = maybe");
   Assert.Equal(0,Plays("voice2"));
   Edit(plugin,"maybe","True");
   Assert.Equal(2,Plays("voice2"));
  }finally{plugin.SendMessage("OnDestroy");}
  Assert.Equal(2,Plays("voice1"));
 }
}
