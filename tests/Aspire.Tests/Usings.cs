namespace Aspire.Tests;
