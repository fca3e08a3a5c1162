#!/bin/sh
# Stands in for the AudioDialogues catalog: 738 placeholder rows.
for i in $(seq 738); do printf 'voice%s\tSpeech (random)\tLine %s\n' "$i" "$i"; done
