// The start: does the mod loader's and the game's part and no more (see README).
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using DapMeUp;
using DapMeUpFix;
using UnityEngine;

const decimal Step = 0.1m;

if (args.Length > 0)
{
    // The optional first argument is DapMeUp's folder; without it, only the fix loads.
    Chainloader.LoadPlugin<DapMeUpPlugin>(Path.Combine(Path.GetFullPath(args[0]), "DapMeUp.dll"));
}
Chainloader.LoadPlugin<DapMeUpFixPlugin>(typeof(DapMeUpFixPlugin).Assembly.Location);
Character.localCharacter = new GameObject("Player").AddComponent<Character>();
GUIManager gui = new GameObject("GUIManager").AddComponent<GUIManager>();

// The remaining arguments are grab times in seconds, parsed invariantly so "0.8" reads the same in
// any locale.
decimal[] grabs = args.Skip(1).Select(a => decimal.Parse(a, CultureInfo.InvariantCulture)).ToArray();
decimal end = grabs.DefaultIfEmpty(0m).Max() + 1.5m;
// Decimal steps stay exact. With grabs 0 and 0.8, end is 2.3, so frames run at 0.0 to 2.2, 23
// frames.
for (decimal time = 0; time < end; time += Step)
{
    // Each grab falls in exactly one half-open frame window and fires before that frame runs.
    foreach (decimal grab in grabs.Where(g => g >= time && g < time + Step))
    {
        gui.Grasp();
    }
    Time.RunFrame((float)Step);
}
