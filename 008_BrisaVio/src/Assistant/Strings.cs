// The hidden-string entries that ChatMessageContent reads as Strings.X(). Their text is not in
// this code base and no table declares them, so every entry throws: a job that reaches one stops
// there.
using OBRIVIA.Exceptions;

namespace BrisaVio.Assistant
{
    internal static class Strings
    {
        static string Missing(string entry)
        {
            throw new LocalizedException("String table entry {0} is not in this code base.", "Strings." + entry);
        }

        public static string Text() => Missing(nameof(Text));
        public static string Image() => Missing(nameof(Image));
        public static string Audio() => Missing(nameof(Audio));
        public static string InvalidMessageType() => Missing(nameof(InvalidMessageType));
        public static string Base64Pattern() => Missing(nameof(Base64Pattern));
        public static string InvalidMessageContent() => Missing(nameof(InvalidMessageContent));
        public static string FileKeyPattern() => Missing(nameof(FileKeyPattern));
        public static string InvalidFileKey() => Missing(nameof(InvalidFileKey));
        public static string RequestConstantsMessagesRole() => Missing(nameof(RequestConstantsMessagesRole));
        public static string Data() => Missing(nameof(Data));
        public static string Format() => Missing(nameof(Format));
        public static string AudioData() => Missing(nameof(AudioData));
    }
}
