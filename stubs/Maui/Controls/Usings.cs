// Usings shared by the stand-in's files.
global using Microsoft.Maui.Dispatching;
global using Microsoft.Maui.Handlers;
