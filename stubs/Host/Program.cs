// Stand-in for the phone (see README): started by a later issue.
System.Console.WriteLine("Aspire host stand-in");
