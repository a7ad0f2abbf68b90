/*
 * Hosts one chat in a WPF window and lets its ChatWindowViewModel drive it. Assigning the view
 * model as DataContext fires the DataContextChanged handler. That handler stores the view model
 * and hands it delegates for leaving, closing, focusing and restoring the window. On closing,
 * every message in the chat is marked read, the unread counts are raised again, and the new count
 * is sent to the main window for its taskbar icon.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Models;
using System;
using System.ComponentModel;
using System.Windows;
using ViewModels;
using ViewModels.Messages;

namespace Communicator.Views;

public partial class ChatWindow : Window
{
    private ChatWindowViewModel? viewModel;
    private global::Models.Chat? _chat;
    public bool IsClosing { get; private set; } = false;
    public ChatWindow(global::Models.Chat chat, ChatWindowViewModel viewModel)
    {
        _chat = chat;
        // Handlers are attached before DataContext is assigned, so the assignment below already
        // reaches ChatWindow_DataContextChanged.
        this.Closing += ChatWindow_Closing;
        this.DataContextChanged += ChatWindow_DataContextChanged;
        InitializeComponent();
        if (viewModel == null)
        {
            this.Close();
        }
        else
        {
            // The viewModel field is set only through the DataContextChanged handler, never from
            // this parameter.
            this.DataContext = viewModel;
        }
    }
    private void ChatWindow_Closing(object? sender, CancelEventArgs e)
    {
        IsClosing = true;
        if(_chat != null)
        {
            foreach (var message in _chat.Messages)
            {
                message.HasBeenRead = true;
            }
            _chat.RaiseUnreadMessegs();
        }
        if (viewModel != null)
        {
            LeaveChat();
            viewModel.ChatViewModel.RaiseUnreadMessegesCount();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MainUpdateTaskbarIconMessage(viewModel.ChatViewModel.UnreadMessegesCount));

        }
    }

    private void ChatWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        this.viewModel = DataContext as ChatWindowViewModel;
        if (this.viewModel != null)
        {
            this.viewModel.LeaveChatAction = LeaveChat;
            this.viewModel.CloseWindowAction = CustomClose;
            this.viewModel.BringWindowOnTopAction = CustomGetFocus;
            this.viewModel.RestoreWindowAction = RestoreWindw;
        }
    }
    private void RestoreWindw()
    {
        // BeginInvoke queues the restore on this window's dispatcher, so the delegate may be
        // called from any thread.
        this.Dispatcher.BeginInvoke(() =>
            {
                WindowState = WindowState.Normal;
                this.Activate();
            });

    }
    private void CustomGetFocus()
    {
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            this.Activate();
            this.Focus();
        });
    }

    private void LeaveChat()
    {
        CustomClose();
    }
    private void CustomClose()
    {
        // Runs on the UI thread: the view model is told first, then the window closes and the main
        // window is asked to restore.
        DispatcherHelper.RunAsync(() =>
        {
            viewModel.WindowIsClosed();
            this.Close();
            Messenger.Default.Send(new RestoreMainWindowMessage());
        });
    }

    private void Window_Activated(object sender, EventArgs e)
    {
        if (viewModel != null)
        {
            viewModel.ThisWindowHadFocus();
            // Activating the window counts as reading the chat, so unread state is cleared each
            // time it gains focus.
            viewModel.MessagesRead();
        }
    }

}
