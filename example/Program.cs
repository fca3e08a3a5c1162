// The game's part: sends the plugin Awake, Update each frame and OnDestroy, and plays each input line.
#:project ../src/ValheimVoiceControls.csproj
#:property PublishAot=false
using UnityEngine;
using ValheimVoiceControls;
using static AudioDialogues.AudioDialoguesPlugin;

var plugin=new VoiceControls();plugin.SendMessage("Awake");var clock=System.Diagnostics.Stopwatch.StartNew();
for(var read=Task.Run(Console.ReadLine);;){
 Time.realtimeSinceStartup=(float)clock.Elapsed.TotalSeconds;plugin.SendMessage("Update");
 // Waits at most 15 ms for input, so Update keeps running between lines.
 if(!read.Wait(15)) continue;
 var line=read.Result;if(line==null) break;read=Task.Run(Console.ReadLine);
 var key=line.StartsWith("3d ")?line[3..]:line;
 if(key!=line) PlaySpatial(null,key); else Play2D(key);
 // The key reaches Played only if the plugin let the call through.
 Console.WriteLine((Played.Remove(key)?"played ":"silenced ")+key);
}
plugin.SendMessage("OnDestroy");
