namespace EnglishTrainer
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json;

    /// <summary>
    /// Provides shared access to the list of words used by the trainer.
    /// </summary>
    public static partial class WordBank
    {
        /// <summary>
        /// Represents a list of <see cref="Word"/> objects in the word bank.
        /// </summary>
        /// <remarks>
        /// This private static field is used internally by the <see cref="WordBank"/> class to store and manage the collection
        /// of words. It is initialized from words.json by <see cref="LoadWords"/>.
        /// </remarks>
        private static List<Word> wordList = LoadWords();

        /// <summary>
        /// Represents a random number generator instance used for producing random numerical values.
        /// </summary>
        /// <remarks>
        /// This variable is a static and read-only field of type <see cref="Random"/>, creating a shared instance accessible across
        /// the class.
        /// </remarks>
        private static readonly Random random = new();

        /// <summary>
        /// Reads the word bank from words.json beside the program.
        /// </summary>
        private static List<Word> LoadWords()
        {
            // BaseDirectory is the program's folder, so the file is found whatever the working
            // directory is.
            var path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "words.json");
            // A file holding JSON null gives an empty list. A missing or malformed file throws
            // inside the static initializer, so the first use of WordBank fails.
            return JsonSerializer.Deserialize<List<Word>>(System.IO.File.ReadAllText(path)) ?? [];
        }
    }
}
