/*
 * Message holding one integer, Number, given to its constructor.
 */
namespace ViewModels.Messages
{
    public class MainUpdateTaskbarIconMessage
    {
        public MainUpdateTaskbarIconMessage(int number)
        {
            Number = number;
        }

        public int Number { get; set; }
    }
}
