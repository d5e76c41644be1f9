/*
 * The barcode logger: nothing reaches its own file until debug mode is on; then each level is
 * written with its header, exceptions with their chain; debug dumps put input and output in one
 * file beside the log, and conflict resolution logs go to their own subfolder.
 */
using System;
using System.IO;
using System.Linq;
using ValmeVel.Barcode;
using ValmeVel.Barcode.Base.CodeQuality;
using Xunit;

namespace Server.Base.Tests
{
    public class BarcodeLoggerTests
    {
        /// <summary>
        /// Each test gets its own new folder name under the temp path; this method does not create
        /// the folder.
        /// </summary>
        private static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "barcode-log-" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void WritesEachLevelOnlyOnceDebugModeIsOn()
        {
            string folder = NewFolder();
            var logger = new BarcodeLogger();
            // This message is written before debug mode is on, and the assertions below expect it
            // to be missing from the log file.
            logger.LogInfoToBrarezaLog("before debug mode");
            Assert.False(logger.IsDebugEnabled);

            logger.EnableDebugLoggingMode(folder);
            logger.LogInfoToBrarezaLog("an info");
            logger.LogWarningToBrarezaLog("a warning");
            logger.LogErrorToBrarezaLog("an error");
            logger.LogMessageToCustomFile("");
            // The call with a null exception is expected to leave no line.
            logger.LogExceptionToBrarezaLog("not logged", null);
            logger.LogExceptionToBrarezaLog("a failure", new ApplicationException("outer", new InvalidOperationException("inner")));

            // Every level goes into a single .log file in the folder given to
            // EnableDebugLoggingMode.
            string[] lines = File.ReadAllLines(Directory.GetFiles(folder, "*.log").Single());
            Assert.DoesNotContain(lines, l => l.Contains("before debug mode") || l.Contains("not logged"));
            // The lines keep the order of the calls. A warning is written at MESSAGE level with
            // the "!!!WARNING!!! " prefix.
            Assert.EndsWith("|MESSAGE|an info", lines[0]);
            Assert.EndsWith("|MESSAGE|!!!WARNING!!! a warning", lines[1]);
            Assert.EndsWith("|ERROR|an error", lines[2]);
            Assert.EndsWith("|EXCEPTION|a failure", lines[3]);
            // The outer exception is marked with "----> " and the inner one with "+--> ".
            Assert.Contains(lines, l => l.Contains("----> System.ApplicationException: outer"));
            Assert.Contains(lines, l => l.Contains("+--> ") && l.Contains("System.InvalidOperationException: inner"));
        }

        [Fact]
        public void DumpsAndConflictResolutionLogsGoToTheirFolders()
        {
            string folder = NewFolder();
            var logger = new BarcodeLogger();
            // This dump is written while debug mode is off, and the assertions expect no file to
            // appear.
            logger.WriteDebugToFileInLogDirectory("off.xml", "dropped", false);
            logger.EnableDebugLoggingMode(folder);
            // The input and the output written under the same file name end up in one file. The
            // title comes first, then the input and output sections, separated as the expected
            // text shows.
            logger.WriteDebugToFileInLogDirectoryForXPDInputXML("screen.txt", "<in/>", "Screen");
            logger.WriteDebugToFileInLogDirectoryForXPDOutputXML("screen.txt", "<out/>");
            // With this path, the conflict log lands in a ConflictResolutionLogs subfolder under
            // the given folder.
            logger.ConflictResolutionPath = folder + "\\";
            logger.WriteConflictResolution("batch.txt", "resolved", false);

            Assert.False(File.Exists(Path.Combine(folder, "off.xml")));
            Assert.Equal("Screen\r\n\r\nInput XML: \r\n\r\n<in/>\r\n\r\nOutput XPD: \r\n\r\n<out/>",
                File.ReadAllText(Path.Combine(folder, "screen.txt")));
            Assert.Equal("resolved", File.ReadAllText(Path.Combine(folder, "ConflictResolutionLogs", "batch.txt")));
        }

        [Fact]
        public void BootstrapperRegistersTheLoggerBehindTheStaticFront()
        {
            var container = new IOCContainer();
            // Configure registers ILogger in the container and sets the static IsConfigured flag.
            Bootstrapper.Configure(container);

            Assert.True(Bootstrapper.IsConfigured);
            Assert.IsType<BarcodeLogger>(container.Resolve<ILogger>());
            // The generic and the Type-based Resolve return the same instance.
            Assert.Same(container.Resolve<ILogger>(), container.Resolve(typeof(ILogger)));
            // Configuring the same container again throws, because ILogger is already registered.
            Assert.Throws<TypeAlreadyRegisteredException>(() => Bootstrapper.Configure(container));
        }

        [Fact]
        public void ContainerResolvesSingletonsAndRebuildsTransients()
        {
            var container = new IOCContainer();
            var list = new System.Collections.ArrayList { 1 };
            // The same list is registered as a singleton under IList and as a transient under
            // ICloneable.
            container.RegisterSingleton<System.Collections.IList>(list);
            container.Register<ICloneable>(list, LifeCycle.Transient);

            Assert.Same(list, container.Resolve<System.Collections.IList>());
            var rebuilt = container.Resolve<ICloneable>();
            Assert.IsType<System.Collections.ArrayList>(rebuilt);
            // The transient registration hands out a different ArrayList rather than the
            // registered one.
            Assert.NotSame(list, rebuilt);
            // Resolving a type that was never registered throws TypeNotRegisteredException.
            Assert.Throws<TypeNotRegisteredException>(() => container.Resolve<ArrayTypeMismatchException>());
        }
    }
}
