// The README's start command: does the engine's part (creates the game script and calls Start, as
// the engine does on its first frame).
new HB_FullInit().Start();
