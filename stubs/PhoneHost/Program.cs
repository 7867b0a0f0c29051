// The phone: starts Fake Photo and takes the user's taps as commands, one a line, from standard input.
new PhoneHost.Phone().Run();
