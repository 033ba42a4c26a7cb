// Starts the app on the stand-in host: the screen as text, taps and waits from standard input.
Stubs.Launcher.Run(typeof(ChristmasAdults.Droid.MainActivity).Assembly, System.Console.In, System.Console.Out);
