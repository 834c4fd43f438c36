# MCP stdio proxy: an AI client starts this script (powershell/pwsh -File). It reads one JSON-RPC
# request per line from standard input, answers initialize (instructions from talimatlar.json) and
# tools/list (from araclar.json) itself, forwards every other request to the add-in's bridge on
# 127.0.0.1 at the port written in durum.json, and writes each reply as one line to standard output.
$ErrorActionPreference = 'Stop'
$klasor = $PSScriptRoot
$utf8 = New-Object System.Text.UTF8Encoding($false)
$girdi = New-Object System.IO.StreamReader([Console]::OpenStandardInput(), $utf8)
$cikti = New-Object System.IO.StreamWriter([Console]::OpenStandardOutput(), $utf8)
$cikti.NewLine = "`n"
$cikti.AutoFlush = $true
$script:baglanti = $null

function Oku([string]$ad) { [System.IO.File]::ReadAllText((Join-Path $klasor $ad), $utf8).Trim() }

function Kopru {
    if ($script:baglanti -and $script:baglanti.Connected) { return }
    $durum = Oku 'durum.json' | ConvertFrom-Json
    if (-not $durum.calisiyor) { throw "Revit köprüsü kapalı: Revit'i açın veya Astra MCP panelinden köprüyü başlatın." }
    $script:baglanti = New-Object System.Net.Sockets.TcpClient('127.0.0.1', [int]$durum.port)
    $akim = $script:baglanti.GetStream()
    $script:okuyucu = New-Object System.IO.StreamReader($akim, $utf8)
    $script:yazici = New-Object System.IO.StreamWriter($akim, $utf8)
    $script:yazici.NewLine = "`n"
    $script:yazici.AutoFlush = $true
}

function Ilet([string]$satir) {
    # A dropped connection (Revit restarted) is opened again once before giving up.
    for ($deneme = 0; $deneme -lt 2; $deneme++) {
        try {
            Kopru
            $script:yazici.WriteLine($satir)
            $cevap = $script:okuyucu.ReadLine()
            if ($null -ne $cevap) { return $cevap }
        } catch { if ($deneme -eq 1) { throw } }
        if ($script:baglanti) { $script:baglanti.Close() }
        $script:baglanti = $null
    }
    throw 'Revit köprüsü bağlantıyı kapattı.'
}

while ($null -ne ($satir = $girdi.ReadLine())) {
    if ($satir.Trim().Length -eq 0) { continue }
    try { $istek = $satir | ConvertFrom-Json -AsHashtable }
    catch { $cikti.WriteLine('{"jsonrpc":"2.0","id":null,"error":{"code":-32700,"message":"Geçersiz JSON"}}'); continue }
    if ($null -eq $istek -or -not $istek.ContainsKey('id') -or $null -eq $istek['id']) { continue }  # bildirim
    $id = ConvertTo-Json $istek['id'] -Compress
    switch ($istek['method']) {
        'initialize' {
            $surum = '2025-06-18'
            if ($istek['params'] -and $istek['params']['protocolVersion']) { $surum = $istek['params']['protocolVersion'] }
            $cikti.WriteLine('{"jsonrpc":"2.0","id":' + $id + ',"result":{"protocolVersion":' + (ConvertTo-Json $surum) +
                ',"capabilities":{"tools":{}},"serverInfo":{"name":"ralnorel","version":"1.0.0"},"instructions":' + (Oku 'talimatlar.json') + '}}')
        }
        'tools/list' { $cikti.WriteLine('{"jsonrpc":"2.0","id":' + $id + ',"result":{"tools":' + (Oku 'araclar.json') + '}}') }
        default {
            try { $cikti.WriteLine((Ilet $satir)) }
            catch {
                $mesaj = ConvertTo-Json ([string]$_.Exception.Message) -Compress
                if ($istek['method'] -eq 'tools/call') {
                    $cikti.WriteLine('{"jsonrpc":"2.0","id":' + $id + ',"result":{"content":[{"type":"text","text":' + $mesaj + '}],"isError":true}}')
                } else {
                    $cikti.WriteLine('{"jsonrpc":"2.0","id":' + $id + ',"error":{"code":-32603,"message":' + $mesaj + '}}')
                }
            }
        }
    }
}
