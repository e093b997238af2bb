using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.ResourceManagement.Commons.Command
{
    /// <summary>
    /// A command of a resource tool for one printer: CheckAbility first, then ExecuteCommand,
    /// which writes through Out and ErrorOut.
    /// </summary>
    public abstract class CommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandBase"/> class.
        /// </summary>
        /// <param name="host">The printer as the user named it.</param>
        protected CommandBase(string host)
        {
            Host = host;
        }

        /// <summary>
        /// Gets the printer as the user named it.
        /// </summary>
        public string Host { get; }

        /// <summary>
        /// Gets or sets the arguments the command works on (files or resource names).
        /// </summary>
        public IEnumerable<string> Arguments { get; set; } = new string[0];

        /// <summary>
        /// Gets or sets the writer of messages.
        /// </summary>
        public Action<string> Out { get; set; } = Console.WriteLine;

        /// <summary>
        /// Gets or sets the writer of error messages.
        /// </summary>
        public Action<string> ErrorOut { get; set; } = Console.Error.WriteLine;

        public abstract string Title { get; }

        public abstract bool CheckAbility();

        public abstract bool ExecuteCommand();

        protected void Output(string message) { Out(message); }

        protected void OutputError(string message) { ErrorOut(message); }

        /// <summary>
        /// Lists the choices numbered from 1 and reads a number from the console; an empty line
        /// (or the end of input) gives null, anything else not on the list asks again.
        /// </summary>
        protected T SelectOne<T>(IEnumerable<T> selection, Func<T, string> stringGetter, string prompt) where T : class
        {
            var items = selection.ToList();
            while (true)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    Out(string.Format("{0}: {1}", i + 1, stringGetter(items[i])));
                }
                Console.Write(prompt);
                string line = Console.ReadLine();
                if (string.IsNullOrWhiteSpace(line))
                {
                    return null;
                }
                if (int.TryParse(line.Trim(), out int number) && number >= 1 && number <= items.Count)
                {
                    return items[number - 1];
                }
            }
        }
    }
}
