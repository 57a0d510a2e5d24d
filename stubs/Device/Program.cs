// The stand-in device's start (the phone is Phone.cs): `dotnet run --project stubs/Device -- --data DIR`,
// then commands on stdin. It starts MyNoteBook as Android's MainApplication would, from its MauiProgram.
return StandIn.Phone.Run(MyNoteBook.MauiProgram.CreateMauiApp, args);
