// Stand-in for yasirkula's NativeShare plug-in: the share sheet prints what would be shared and keeps it in LastShared.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NativeShare
{
    private readonly List<string> files = new List<string>();

    // Host API: what the last Share() handed to the share sheet.
    public static NativeShare LastShared { get; private set; }

    static NativeShare()
    {
        Engine.Resetting += () => LastShared = null;
    }

    public IReadOnlyList<string> Files { get { return files; } }
    public string Subject { get; private set; }
    public string Text { get; private set; }

    public NativeShare AddFile(string filePath)
    {
        files.Add(filePath);
        return this;
    }

    public NativeShare SetSubject(string subject)
    {
        Subject = subject;
        return this;
    }

    public NativeShare SetText(string text)
    {
        Text = text;
        return this;
    }

    public void Share()
    {
        Console.WriteLine("share: file=" + string.Join(",", files) + ", subject=" + Subject + ", text=" + Text);
        LastShared = this;
    }
}
