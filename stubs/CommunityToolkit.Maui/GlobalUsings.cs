// What MAUI's SDK makes implicit for the toolkit's own files.
global using Microsoft.Maui;
global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Graphics;
global using Microsoft.Maui.Hosting;
