// What a MAUI app project makes implicit, and the app's own namespaces its files use without a using.
// What MAUI's SDK makes implicit in an app project (see ../shared/DESIGN.md, "Layout").
global using System;
global using System.Collections.Generic;
global using System.IO;
global using System.Linq;
global using System.Net.Http;
global using System.Threading;
global using System.Threading.Tasks;
global using Microsoft.Maui;
global using Microsoft.Maui.ApplicationModel;
global using Microsoft.Maui.ApplicationModel.Communication;
global using Microsoft.Maui.ApplicationModel.DataTransfer;
global using Microsoft.Maui.Authentication;
global using Microsoft.Maui.Devices;
global using Microsoft.Maui.Graphics;
global using Microsoft.Maui.Storage;
global using Aspire.Common;
global using LoginSuccessMessage = Aspire.Common.Services.EmptyMessage;
global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Controls.Hosting;
global using Microsoft.Maui.Hosting;
global using Microsoft.Maui.Dispatching;
