param([string]$text)
$stdin.Write($text)
$stdin.Flush()
