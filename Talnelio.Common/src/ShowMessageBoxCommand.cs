using System.Windows.Forms;

using Talnelio.Common.Commands;
using Talnelio.Common.MessageBoxes;

namespace Talnelio.Common
{
    //Команда, выводляа различние окна сообщений
    public class ShowMessageBoxCommand : Command
    {
        /// <summary> Тип вывода сообщения:
        /// Ошибка, предупреждение, подтверждение, информация
        /// </summary>
        public enum PromptType
        {
            Error,
            Warning,
            Question,
            Info
        };

        /// <summary> Тип окна сообщения </summary>
        ShowMessageBoxCommand.PromptType _prompt;

        /// <summary> Текст сообщения </summary>
        string messageBoxText;
        /// <summary> Описание комманды
        /// Используется для протоколирования </summary>
        string _commandDescription;
        MessageBoxButtons _messageBoxButtons;

        /// <summary>
        /// Defaults to Yes/No buttons. The buttons value only affects Question prompts.
        /// </summary>
        public ShowMessageBoxCommand(PromptType prompt, string message, string commandDescription) : this(prompt, message, commandDescription, MessageBoxButtons.YesNo)
        {
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="prompt">Тип окна сообщения</param>
        /// <param name="message">Текст окна сообщений</param>
        public ShowMessageBoxCommand(PromptType prompt, string message, string commandDescription, MessageBoxButtons buttons)
        {
            _prompt = prompt;
            messageBoxText = message;
            _commandDescription = commandDescription;
            _messageBoxButtons = buttons;
        }

        /// <summary>
        /// Признак, что команда может выполняться только в
        /// отдельном thread
        /// </summary>
        public override bool CanExecuteAsync
        {
            get
            {
                // A message box must run on the calling UI thread, so this command never runs
                // asynchronously.
                return false; //MessageBox.Show()
            }
        }

        /// <summary> Описание комманды </summary>
        public override string Description
        {
            get
            {
                return _commandDescription;
            }
        }

        DialogResult _dialogResult;
        public DialogResult DialogResult
        {
            get 
            {
                return _dialogResult;
            }
        }
        /// <summary>
        /// Выводим через функцию MessageBoxManager.Show()
        /// необходимое сообщение юзеру
        /// </summary>
        protected override bool ConcreteExecute()
        {
            // Error and Info prompts keep this OK result because their Show results are discarded.
            // Warning and Question prompts store the user's answer.
            _dialogResult = DialogResult.OK;
            switch (_prompt)
            {
                case PromptType.Error:
                    MessageBoxManager.Instance.Show(null, messageBoxText, Res.GetString(26934), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    break;
                case PromptType.Warning:
                    _dialogResult = MessageBoxManager.Instance.Show(null, messageBoxText, Res.GetString(22648), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    break;
                case PromptType.Question:
                    _dialogResult = MessageBoxManager.Instance.Show(null, messageBoxText, Res.GetString(22648), _messageBoxButtons, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    break;
                case PromptType.Info:
                    MessageBoxManager.Instance.Show(null, messageBoxText, Res.GetString(26940), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    break;
                // An unknown prompt value shows nothing and reports failure; the DialogResult
                // stays OK.
                default:
                    return false;
            }
            return true;
        }
    }
}
