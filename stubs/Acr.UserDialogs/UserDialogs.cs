// Stand-in for Acr.UserDialogs, of which no version is served here: the phone's dialogs on the console.
// Each dialog prints its title, message and choices and reads the answer from standard input (a choice's
// number or text, y/n, a text, login then password); end of input cancels.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        public static ConsoleUserDialogs Instance { get; } = new ConsoleUserDialogs();

        /// <summary>
        /// The factory is ignored and nothing is kept; the library's Init stores it to find the
        /// activity that shows the dialogs.
        /// </summary>
        public static void Init(Func<object> topActivityFactory)
        {
        }
    }

    public class ConsoleUserDialogs
    {
        public void Alert(string message)
        {
            Alert(new AlertConfig { Message = message });
        }

        public void Alert(AlertConfig config)
        {
            Console.WriteLine("[alert] " + config.Message);
        }

        public void Confirm(ConfirmConfig config)
        {
            Console.WriteLine("[confirm] " + config.Title + ": " + config.Message + " (y/n)");
            string answer = Console.In.ReadLine();
            config.OnAction?.Invoke(answer != null && answer.Trim().ToLower().StartsWith("y"));
        }

        public void ActionSheet(ActionSheetConfig config)
        {
            Console.WriteLine("[actionsheet] " + config.Title);
            for (int i = 0; i < config.Options.Count; i++)
                Console.WriteLine("  " + (i + 1) + ". " + config.Options[i].Key);
            Console.WriteLine("  " + config.CancelText);
            // An answer that matches no option, the cancel text included, closes the sheet without
            // calling anything, since the cancel choice here carries no action.
            string answer = Console.In.ReadLine()?.Trim();
            for (int i = 0; i < config.Options.Count; i++)
                if (config.Options[i].Key == answer || (i + 1).ToString() == answer)
                {
                    config.Options[i].Value();
                    return;
                }
        }

        public void Prompt(PromptConfig config)
        {
            Console.WriteLine("[prompt] " + config.Title + ": " + config.Message + " [" + config.OkText + "]");
            string answer = Console.In.ReadLine();
            // Any line read counts as OK, even an empty one; only end of input gives a cancel.
            config.OnAction?.Invoke(new PromptResult { Ok = answer != null, Text = answer ?? string.Empty });
        }

        public void Login(LoginConfig config)
        {
            Console.WriteLine("[login] " + config.Title + ": " + config.LoginPlaceholder + ", then password");
            string login = Console.In.ReadLine();
            string password = login == null ? null : Console.In.ReadLine();
            config.OnAction?.Invoke(new LoginResult { Ok = password != null, LoginText = login, Password = password });
        }

        public void ShowLoading(string title = null)
        {
            Console.WriteLine("[loading] " + title);
        }

        /// <summary>
        /// Empty, unlike the library's, which closes the loading dialog; ShowLoading here only
        /// prints and leaves nothing open.
        /// </summary>
        public void HideLoading()
        {
        }
    }

    public class AlertConfig
    {
        public string Message { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public Action<bool> OnAction { get; set; }

        public ConfirmConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public string CancelText { get; set; }
        public List<KeyValuePair<string, Action>> Options { get; } = new List<KeyValuePair<string, Action>>();

        public ActionSheetConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ActionSheetConfig Add(string text, Action action)
        {
            Options.Add(new KeyValuePair<string, Action>(text, action));
            return this;
        }

        public ActionSheetConfig SetCancel(string text = "Cancel")
        {
            CancelText = text;
            return this;
        }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public Action<PromptResult> OnAction { get; set; }

        public PromptConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }
    }

    public class PromptResult
    {
        public bool Ok { get; set; }
        public string Text { get; set; }
    }

    public class LoginConfig
    {
        public string Title { get; set; }
        public string LoginPlaceholder { get; set; }
        public Action<LoginResult> OnAction { get; set; }
    }

    public class LoginResult
    {
        public bool Ok { get; set; }
        public string LoginText { get; set; }
        public string Password { get; set; }
    }
}
