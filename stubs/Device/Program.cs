// The Android host's part (stand-in, see README): starts lanraVel's MainLauncher activity on the
// stand-in device and reads the device's commands from standard input, one a line.
Android.App.Device.Start(typeof(lanraVel.SplashActivity));
Android.App.Device.Run(System.Console.In);
