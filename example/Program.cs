// The example that does the host's part for the blocks, and no more:
//   mono TalroRixExample.exe BLOCK [Property=Value ...] [+ BLOCK [Property=Value ...] ...]
// For each block in turn it creates it, sets its properties from the text through their
// converters, lists its properties as the designer's grid does, runs it through the host
// stand-in's entry and prints its outputs each time one of its events fires.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using TalroRix.ElmeNo;

namespace TalroRixExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            // Anything the blocks or this program format or parse with the current culture then
            // uses '.' decimals, whatever the machine's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (args.Length == 0)
            {
                Console.WriteLine("usage: TalroRixExample.exe BLOCK [Property=Value ...] [+ BLOCK ...]");
                // Exit codes are 2 for usage, 1 for a failed block and 0 when every block ran.
                return 2;
            }
            // Kept alive to the end, so that no collected block stops the board's scan.
            List<TalroRix.Component> blocks = new List<TalroRix.Component>();
            for (int start = 0; start < args.Length; )
            {
                // "+" separates blocks. For "AIRead Chan=1 + AIScan", the first block is args[0]
                // with the one setting args[1], and the next block starts at args[3].
                int end = Array.IndexOf(args, "+", start);
                if (end < 0)
                    end = args.Length;
                try
                {
                    blocks.Add(RunBlock(args[start], new ArraySegment<string>(args, start + 1, end - start - 1)));
                }
                catch (Exception e)
                {
                    // Setters and handlers called through reflection wrap their exceptions, so the
                    // innermost message is the one printed.
                    while (e is TargetInvocationException && e.InnerException != null)
                        e = e.InnerException;
                    Console.WriteLine("{0}: error: {1}", args[start], e.Message);
                    // The first failing block ends the run, and the blocks before it have already
                    // run.
                    return 1;
                }
                start = end + 1;
            }
            return 0;
        }

        static TalroRix.Component RunBlock(string name, IEnumerable<string> settings)
        {
            Assembly library = typeof(AIRead).Assembly;
            // The ElmeNo namespace is searched first, so a name found in both namespaces gives the
            // ElmeNo block.
            Type type = library.GetType("TalroRix.ElmeNo." + name) ?? library.GetType("TalroRix.NumericConverter." + name);
            if (type == null || !type.IsSubclassOf(typeof(TalroRix.Component)))
                throw new ArgumentException("no block of that name");
            TalroRix.Component block = (TalroRix.Component)Activator.CreateInstance(type);

            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(block);
            foreach (string setting in settings)
            {
                int eq = setting.IndexOf('=');
                // The name ends at the first '=', so "Text=a=b" sets Text to "a=b". A setting with
                // no '=' or with an unknown name is rejected.
                PropertyDescriptor property = eq < 0 ? null : properties[setting.Substring(0, eq)];
                if (property == null)
                    throw new ArgumentException("no property to set in '" + setting + "'");
                string text = setting.Substring(eq + 1);
                TypeConverter converter = property.Converter;
                // When the converter cannot read strings, the raw text is passed on, and SetValue
                // throws unless the property takes a string.
                property.SetValue(block, converter.CanConvertFrom(typeof(string)) ? converter.ConvertFromInvariantString(text) : text);
            }

            Console.WriteLine(name + ":");
            Attribute[] browsable = { BrowsableAttribute.Yes };
            TypeConverter blockConverter = TypeDescriptor.GetConverter(block);
            // These are the properties the grid would show: the block's own converter decides them
            // when it supplies properties, and only browsable ones are kept.
            PropertyDescriptorCollection grid = blockConverter.GetPropertiesSupported()
                ? blockConverter.GetProperties(null, block, browsable) : TypeDescriptor.GetProperties(block, browsable);
            foreach (PropertyDescriptor property in grid)
                Console.WriteLine("  {0} = {1}", property.DisplayName, Show(property.GetValue(block)));

            AIScan scan = block as AIScan;
            // This event also serves as the lock object for event output.
            ManualResetEvent backgroundReady = new ManualResetEvent(false);
            int dataReadyCount = 0;
            foreach (EventInfo blockEvent in type.GetEvents())
            {
                // Events inherited from System.ComponentModel.Component, such as Disposed, are not
                // hooked.
                if (blockEvent.DeclaringType == typeof(System.ComponentModel.Component))
                    continue;
                string eventName = blockEvent.Name;
                blockEvent.AddEventHandler(block, new EventHandler(delegate
                {
                    // Events may fire on the scan thread while another is printing, so printing is
                    // serialised to keep the lines from interleaving.
                    lock (backgroundReady)
                    {
                        Console.WriteLine(eventName + ":");
                        // Outputs are taken to be the non-browsable properties, leaving out those
                        // declared by System.ComponentModel.Component.
                        foreach (PropertyDescriptor output in properties)
                            if (!output.IsBrowsable && output.ComponentType != typeof(System.ComponentModel.Component))
                                Console.WriteLine("  {0} = {1}", output.Name, Show(output.GetValue(block)));
                    }
                    // A continuous scan is given Break after its third DataReady.
                    if (eventName == "DataReady" && scan != null && scan.ScanMode == ScanMode.BackgroundContinuous && ++dataReadyCount == 3)
                        scan.Break = true;
                    if (eventName == "BackgroundReady")
                        backgroundReady.Set();
                }));
            }

            block.Run();
            // Foreground scans finish inside Run. Background scans end with BackgroundReady, which
            // is awaited here.
            if (scan != null && scan.ScanMode != ScanMode.Foreground)
                backgroundReady.WaitOne();
            return block;
        }

        /// <summary>A value as text: arrays in full, a 2-D array one row per line.</summary>
        static string Show(object value)
        {
            Array array = value as Array;
            if (array == null)
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            StringBuilder text = new StringBuilder();
            if (array.Rank == 2)
            {
                for (int row = 0; row < array.GetLength(0); row++)
                {
                    // Every row starts on a new line, so a 2×2 array prints as "\n    [0] 1 2\n
                    // [1] 3 4".
                    text.AppendFormat("{0}    [{1}]", Environment.NewLine, row);
                    for (int col = 0; col < array.GetLength(1); col++)
                        text.Append(' ').Append(Convert.ToString(array.GetValue(row, col), CultureInfo.InvariantCulture));
                }
                return text.ToString();
            }
            // Arrays of any other rank are printed flat, in enumeration order, with items
            // separated by spaces.
            foreach (object item in array)
                text.Append(text.Length == 0 ? "" : " ").Append(Convert.ToString(item, CultureInfo.InvariantCulture));
            return text.ToString();
        }
    }
}
