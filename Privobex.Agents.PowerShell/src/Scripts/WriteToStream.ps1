param([byte[]]$data)
$s.Write($data, 0, $data.Length)
